/*
 * A graph node with an integer ID and a list of adjacent node IDs. The list accepts duplicates,
 * and Remove drops only the first occurrence.
 */
using System.Collections.Generic;
using UnityEngine;

public class CGraphNode
{
    private int mID;
    private List<int> mAdjacentNodes;

    public CGraphNode(int ID)
    {
        mID = ID;
        mAdjacentNodes = new List<int>();
    }

    public int ID { get { return mID; } }
    /// <summary>
    /// This returns the live list, so callers can change the node's adjacency directly.
    /// </summary>
    public List<int> AdjacentNodes { get { return mAdjacentNodes; } }

    public void AddAdjacentNode(int ID)
    {
        mAdjacentNodes.Add(ID);
    }

    public void RemoveAdjacentNode(int ID)
    {
        mAdjacentNodes.Remove(ID);
    }
}
