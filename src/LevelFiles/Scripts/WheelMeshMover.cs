using ModTool.Interface;
using UnityEngine;

public class WheelMeshMover : ModBehaviour
{
    public WheelCollider wheelcollider;
    
    void Start()
    {

    }
    
    void Update()
    {
        Vector3 pos; //world pos
        Quaternion rot; //world rot

        // Copies the collider's pose every frame so the visible mesh follows its suspension travel
        // and spin.
        wheelcollider.GetWorldPose(out pos, out rot); //2 out variables are inputted with the wheel's positoin and rotation
        transform.position = pos; //set wheel position to out position
        transform.rotation = rot; //set wheel rotation to out rotation
    }
}
