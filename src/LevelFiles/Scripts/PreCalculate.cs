using UnityEngine;
using ModTool.Interface;

public class PreCalculate : ModBehaviour
{
    public string[] SeedArray = new string[0]; //the codes of the seed the player gave, such as "TD2"
    public string[] GeneratedSeedArray = new string[0];
    public bool GeneratedSeed;

    void Awake()
    {
        // A code is generated only when none was given; Range(1, 3) gives 1 or 2.
        if (SeedArray.Length == 0)
        {
            GeneratedSeedArray = new string[] { "TD" + Random.Range(1, 3) }; //time of day: TD1 day, TD2 night
        }
        GeneratedSeed = true;
    }
}
