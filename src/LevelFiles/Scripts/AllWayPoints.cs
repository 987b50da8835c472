/*
 * Holds both lanes' waypoints, each split into starting points and the rest.
 */
using UnityEngine;
using ModTool.Interface;

public class AllWayPoints : ModBehaviour
{
    public Transform[] StartingPoints;
    public GameObject[] AllCarWaypoints;
    public Transform[] OncomingStartingPoints;
    public GameObject[] AllOncoming;
}
