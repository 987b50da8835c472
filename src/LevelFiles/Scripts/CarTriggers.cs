/*
 * Tracks trigger overlap: enter sets the flag, exit clears it.
 */
using UnityEngine;
using ModTool.Interface;

public class CarTriggers : ModBehaviour
{
    public bool TriggerActivated;

    void OnTriggerEnter(Collider other)
    {
        TriggerActivated = true;
    }

    void OnTriggerExit(Collider other)
    {
        TriggerActivated = false;
    }
}
