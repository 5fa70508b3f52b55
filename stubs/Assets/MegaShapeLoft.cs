// Stand-in for the Mega Shapes asset: MegaShapeLoft (a lofted surface; the game only keeps a reference).
using UnityEngine;

public class MegaShapeLoft : MonoBehaviour
{
}
