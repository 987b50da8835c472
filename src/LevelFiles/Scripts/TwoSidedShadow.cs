using UnityEngine;
using System.Collections.Generic;
using ModTool.Interface;

public class TwoSidedShadow : ModBehaviour
{
    List<MeshRenderer> m_Renderer = new List<MeshRenderer>();

    void Start()
    {
        // Runs once in Start, so only active renderers that exist then are found; ones spawned
        // later keep their shadow mode.
        foreach (var item in FindObjectsOfType(typeof(MeshRenderer)) as MeshRenderer[]) //finds all current instances of mesh
        {
            // Exact, case-sensitive match on the top-level object's name.
            if (item.transform.root.name == "RoomParent") //checks if roots name is RoomParent
            {
                if (m_Renderer.Contains(item)) //sees if the renderer is already in the list (prevents doubling)
                {
                    continue;
                }
                m_Renderer.Add(item);
            }
        }

        foreach (var item in m_Renderer)
        {
            item.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided; //makes all shadows 2 sided
        }
    }

    void Update()
    {

    }
}
