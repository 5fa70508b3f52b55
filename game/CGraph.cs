using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Undirected graph with unit-length edges. The adjacency list and the per-node lists are updated
/// together in SetAdjacent.
/// </summary>
public class CGraph
{
    private bool[,] mAdjacencyMatrix;
    private List<List<int>> mAdjacencyList; //used for quicker shortest path computation since we know there will most likely be very few connected nodes
    private List<CGraphNode> mNodes;

    public List<CGraphNode> Nodes { get { return mNodes; } }

    public void Init(int numNodes)
    {
        mNodes = new List<CGraphNode>();
        for (int i = 0; i < numNodes; ++i)
        {
            mNodes.Add(new CGraphNode(i));
        }

        mAdjacencyList = new List<List<int>>(numNodes); //for each node stores a list of other nodes that it's connected too
        for (int i = 0; i < numNodes; ++i)
        {
            mAdjacencyList.Add(new List<int>(numNodes));
        }

        mAdjacencyMatrix = new bool[numNodes, numNodes];//all false initially
    }

    //each node has a likeihood of being connected to p to every other node. post-connecting any nodes that are now islands
    public void GenerateRandom(int numNodes, float p)
    {
        Init(numNodes);

        bool connected;
        // Each unordered pair is rolled once, because j starts after i.
        for (int i = 0; i < numNodes - 1; ++i)
        {
            for (int j = i + 1; j < numNodes; ++j)
            {
                connected = UnityEngine.Random.Range(0f, 1f) <= p;
                SetAdjacent(i, j, connected);
            }
        }

        // Linking isolated nodes does not join separate components, so some node pairs may still
        // have no path between them.
        AdoptOrphans();

        Debug.Log(this);
    }

    private void AdoptOrphans()
    {
        var orphanIDs = new List<int>();
        var connectedIDs = new List<int>();
        for (int i = 0; i < mAdjacencyList.Count; ++i)
        {
            if (mAdjacencyList[i].Count == 0)
            {
                orphanIDs.Add(i);
            }
            else
            {
                connectedIDs.Add(i);
            }
        }

        // If no node got an edge, every node stays isolated.
        if (connectedIDs.Count == 0)
        {
            return;
        }

        for (int i = 0; i < orphanIDs.Count; ++i)
        {
            // Each orphan joins a node that was connected before this loop, never another orphan.
            SetAdjacent(orphanIDs[i], connectedIDs[UnityEngine.Random.Range(0, connectedIDs.Count)], true);
        }
    }

    public void SetAdjacent(int node1, int node2, bool adjacent)
    {
        mAdjacencyMatrix[node1, node2] = adjacent;
        // Adding does not check for an existing edge, so setting the same pair adjacent twice
        // stores it twice.
        if (adjacent)
        {
            mAdjacencyList[node1].Add(node2);
            mAdjacencyList[node2].Add(node1);
            mNodes[node1].AddAdjacentNode(node2);
            mNodes[node2].AddAdjacentNode(node1);
        }
        else
        {
            mAdjacencyList[node1].Remove(node2);
            mAdjacencyList[node2].Remove(node1);
            mNodes[node1].RemoveAdjacentNode(node2);
            mNodes[node2].RemoveAdjacentNode(node1);
        }
    }

    /// <summary>
    /// Returns node IDs from start to destination inclusive. For the chain 0-1-2 it returns
    /// [0,1,2]. It returns an empty list when the start equals the destination or when the
    /// destination is unreachable.
    /// </summary>
    public List<int> GetShortestPath(int startingID, int destinationID)
    {
        if (startingID == destinationID)
        {
            return new List<int>();
        }

        //see http://en.wikipedia.org/wiki/A*_search_algorithm
        //init A*
        var closedSet = new List<CGraphNode>();//contains a list of nodes already checked
        var openSet = new List<CGraphNode>();//contains a list of nodes that haven't been checked yet, but could be possible next nodes in the path
        openSet.Add(mNodes[startingID]);//start at the starting node

        var cameFromMap = new Dictionary<CGraphNode, CGraphNode>();//map of all the nodes traveled - matches a node to it's parent node

        var pathDistance = new Dictionary<CGraphNode, float>();//contains the shortest distance recorded to the given node
        pathDistance[mNodes[startingID]] = 0;//the starting node has zero cost

        var cost = new Dictionary<CGraphNode, float>();//contains the costs going to other nodes
        cost[mNodes[startingID]] = AStarCostEstimate(startingID, destinationID);

        //loop(closed set/open set)
        while (openSet.Count > 0)
        {
            // The estimate is the same for every node and the nodes are taken in insertion order.
            // The search therefore expands nodes breadth-first, which still finds the fewest-edge
            // path.
            var current = openSet[0];//current node to check
            if (current.ID == destinationID)
            {
                return AStarReconstructPath(cameFromMap, mNodes[destinationID]);
            }

            openSet.Remove(current);
            closedSet.Add(current);

            foreach (var neighborID in current.AdjacentNodes)
            {
                var neighbor = mNodes[neighborID];
                //node has already been checked, no need to check again
                if (closedSet.Contains(neighbor))
                {
                    continue;
                }

                // Every edge costs 1.
                var tentativeDistance = pathDistance[current] + 1;
                if (!openSet.Contains(neighbor) || tentativeDistance < pathDistance[neighbor])
                {
                    cameFromMap[neighbor] = current;
                    pathDistance[neighbor] = tentativeDistance;
                    cost[neighbor] = pathDistance[neighbor] + AStarCostEstimate(neighbor.ID, destinationID);
                    if (!openSet.Contains(neighbor))
                    {
                        openSet.Add(neighbor);//put the node on the list so it can be explored in the future
                    }
                }
            }
        }

        //if we get here the path wasn't found-return an empty list
        Debug.Log("failed to find path from " + startingID + " to " + destinationID);
        return new List<int>();
    }

    private float AStarCostEstimate(int startingID, int destinationID)
    {
        return mNodes.Count;//at the most every node will have to be checked, so this is a decent estimate, but isn't the best
    }

    /// <summary>
    /// Walks the parent links back to the start, then appends on the way out so the order runs from
    /// start to end.
    /// </summary>
    private List<int> AStarReconstructPath(Dictionary<CGraphNode, CGraphNode> cameFromMap, CGraphNode current)
    {
        var path = new List<int>();
        if (cameFromMap.ContainsKey(current))
        {
            path = AStarReconstructPath(cameFromMap, cameFromMap[current]);
            path.Add(current.ID);
        }
        else
        {
            path.Add(current.ID);
        }

        return path;
    }

    public override string ToString()
    {
        var str = "connection info:\n";
        for (int i = 0; i < mAdjacencyList.Count; ++i)
        {
            str += "node " + i + ": ";
            for (int j = 0; j < mAdjacencyList[i].Count; ++j)
            {
                str += mAdjacencyList[i][j];
                if (j < mAdjacencyList[i].Count - 1)
                {
                    str += ", ";
                }
            }
            str += "\n";
        }

        return str;
    }
}
