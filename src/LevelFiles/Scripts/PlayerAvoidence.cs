/*
 * Each frame gives the bearing in degrees and the distance from this object to the active
 * Player_Human; when none is found, both reset to 0 and 100.
 */
using UnityEngine;
using ModTool.Interface;

public class PlayerAvoidence : ModBehaviour
{
    public float Angle;
    public float ObstacleDistance = 100;

    void Update()
    {
        GameObject player = GameObject.Find("Player_Human");
        if (player == null)
        {
            Angle = 0;
            ObstacleDistance = 100;
            return;
        }

        Vector3 relativePoint = transform.InverseTransformPoint(player.transform.position);
        Angle = -Mathf.Atan2(relativePoint.x, relativePoint.z) * Mathf.Rad2Deg; //negative when the player is to the right
        ObstacleDistance = Vector3.Distance(player.transform.position, transform.position);
    }
}
