// The host's part, which Unity plays in the game: lays out one level in code, as its scene would hold it, runs its
// frames on the stand-in and prints what the level's scripts do. The arguments are the seed's codes, such as TD2.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

// Builds the level from the seed codes in args and runs frames until each car has ended its route
// once, capped at 20000 frames, which is 400 seconds at a 0.02 step. On the way it fires and
// clears the first car's brake trigger and prints each car's state. Afterwards it prints the seed,
// each car's paint and lights, every mesh renderer's shadow mode and one wheel mesh against its
// collider.
TrafficAI[] cars = Level.Build(args);
// laps counts route ends per car; lastIndex keeps each car's waypoint index from the frame before.
int[] laps = new int[cars.Length], lastIndex = cars.Select(car => car.WaypointsIndex).ToArray();
for (int frame = 1; laps.Contains(0) && frame <= 20000; frame++)
{
    // something crosses in front of the first car: the physics engine tells its brake trigger
    if (frame == 300 || frame == 400)
    {
        // SendMessage reaches CarTriggers with null for the other collider, setting
        // TriggerActivated at frame 300 and clearing it two seconds later.
        cars[0].BrakeTrigger.gameObject.SendMessage(frame == 300 ? "OnTriggerEnter" : "OnTriggerExit", null);
    }
    Engine.Frame();
    for (int i = 0; i < cars.Length; i++)
    {
        TrafficAI car = cars[i];
        // A step larger than one is the wrap at a route's end: in the tests the ongoing car goes
        // from index 4 back to 1, and the oncoming one from 0 to 4.
        if (System.Math.Abs(car.WaypointsIndex - lastIndex[i]) > 1)
        {
            laps[i]++;
            System.Console.WriteLine($"{frame,5} {car.name}: end of its route, teleported to {car.transform.position}");
        }
        lastIndex[i] = car.WaypointsIndex;
        if (frame % 100 == 0)
        {
            System.Console.WriteLine($"{frame,5} {car.name}: at {car.transform.position}, waypoint {car.WaypointsIndex} ({car.DestinationGO.name}), speed {car.GetComponent<Rigidbody>().velocity.magnitude:F1}, steer {car.SteeringWheels[0].steerAngle:F0}, brake {car.TestBrakeFloat:F0}");
        }
    }
}

PreCalculate seed = cars[0].FinishedSeed;
System.Console.WriteLine($"seed: {string.Join(" ", seed.SeedArray)}, generated: {string.Join(" ", seed.GeneratedSeedArray)}");
foreach (TrafficAI car in cars)
{
    // materials makes the renderer's own copies on first use, in the order Level.Car set: 0 paint,
    // 1 head lights, 2 tail lights.
    Material[] materials = car.CarBody.materials;
    System.Console.WriteLine($"{car.name}: paint {materials[0].color}, head lights {(car.transform.Find("HeadLights").gameObject.activeSelf ? "on" : "off")} with emission {materials[1].GetColor("_EmissionColor")}, tail lights {materials[2].GetColor("_EmissionColor")}");
}
// These are the MeshRenderers of active objects in creation order: Floor, Wall, Ceiling,
// StreetLamp, then the two car bodies.
foreach (MeshRenderer renderer in Object.FindObjectsOfType(typeof(MeshRenderer)))
{
    System.Console.WriteLine($"{renderer.name} (root {renderer.transform.root.name}): shadows {renderer.shadowCastingMode}");
}
// The first active WheelMesh0 is the ongoing car's front left mesh, because that car is built
// first.
WheelMeshMover wheel = GameObject.Find("WheelMesh0").GetComponent<WheelMeshMover>();
System.Console.WriteLine($"wheel mesh at {wheel.transform.position}, its collider at {wheel.wheelcollider.transform.position}");

// The level as its scene would hold it, for the example and the tests.
public static class Level
{
    // the ongoing lane round a closed road; the oncoming lane runs beside it, 4 away
    static readonly Vector3[] Road = { new Vector3(0, 0, 0), new Vector3(0, 0, 40), new Vector3(40, 0, 40), new Vector3(40, 0, 0), new Vector3(6, 0, 0) };
    /// <summary>
    /// Road[4] at (6, 0, 0) gives (2, 0, 4), where the oncoming car starts.
    /// </summary>
    static readonly Vector3 Beside = new Vector3(-4, 0, 4);

    /// <summary>
    /// The parent is set before localPosition because setting a parent keeps the world position, so
    /// the other order would take the offset as a world position.
    /// </summary>
    public static GameObject Place(string name, Vector3 position, Transform parent = null)
    {
        GameObject placed = new GameObject(name);
        placed.transform.parent = parent;
        placed.transform.localPosition = position;
        return placed;
    }

    public static TrafficAI[] Build(string[] seed)
    {
        GameObject precalculate = Place("Precalculate", Vector3.zero);
        // It is set before any frame, so PreCalculate.Awake, run in the first Engine.Frame, sees
        // it.
        precalculate.AddComponent<PreCalculate>().SeedArray = seed;
        AllWayPoints allWayPoints = precalculate.AddComponent<AllWayPoints>();
        Transform[] ongoing = Road.Select((point, i) => Place("Waypoint" + i, point).transform).ToArray();
        Transform[] oncoming = Road.Select((point, i) => Place("OncomingWaypoint" + i, point + Beside).transform).ToArray();
        // Each lane's first point is its starting point, and the other four are its waypoints.
        allWayPoints.StartingPoints = ongoing.Take(1).ToArray();
        allWayPoints.AllCarWaypoints = ongoing.Skip(1).Select(point => point.gameObject).ToArray();
        allWayPoints.OncomingStartingPoints = oncoming.Take(1).ToArray();
        allWayPoints.AllOncoming = oncoming.Skip(1).Select(point => point.gameObject).ToArray();

        Place("Ongoing_Teleport_Spot", Road[0]).transform.LookAt(Road[1]);
        Place("PathFollowerWarp", Road[0]);
        Place("FailSafePos", new Vector3(0, 0, 20));
        // The oncoming lane starts at its last point, facing the one before, because that car
        // walks backward.
        Place("Car_Oncoming_Teleport_Spot", oncoming[4].position).transform.LookAt(oncoming[3].position);
        Place("CarOncomingPathFollowerWarp", oncoming[4].position);
        Place("OncomingFailSafePos", new Vector3(36, 0, 24));
        Place("Player_Human", new Vector3(-12, 0, 20));

        // The root of the room's parts is RoomParent, while the street lamp is its own root.
        GameObject room = Place("RoomParent", new Vector3(60, 0, 60));
        room.AddComponent<TwoSidedShadow>();
        foreach (string part in new[] { "Floor", "Wall", "Ceiling" })
        {
            Place(part, Vector3.zero, room.transform).AddComponent<MeshRenderer>();
        }
        Place("StreetLamp", new Vector3(-8, 0, 0)).AddComponent<MeshRenderer>();

        return new[] { Car("Ongoing", ongoing, false), Car("Oncoming", oncoming, true) };
    }

    // a car starts with its path follower at the first waypoint of its walk
    static TrafficAI Car(string name, Transform[] route, bool oncoming)
    {
        int first = oncoming ? route.Length - 1 : 0;
        GameObject car = Place(name, route[first].position);
        TrafficAI ai = car.AddComponent<TrafficAI>();
        ai.IsOncoming = oncoming;
        ai.WaypointsIndex = first;
        ai.Pathfollower = Place(name + "PathFollower", route[first].position).AddComponent<NavMeshAgent>();
        car.AddComponent<Rigidbody>();
        ai.AvoidenceComponent = car.AddComponent<PlayerAvoidence>();
        ai.BrakeTrigger = Place("BrakeTrigger", new Vector3(0, 0, 3), car.transform).AddComponent<CarTriggers>();
        Place("HeadLights", new Vector3(0, 0.5f, 2), car.transform);

        ai.CarBody = car.AddComponent<MeshRenderer>();
        ai.CarBody.sharedMaterials = new[] { new Material("Paint"), new Material("HeadLights"), new Material("TailLights") };
        ai.Paint1 = new Color(0.8f, 0.1f, 0.1f);
        ai.Paint2 = new Color(0.1f, 0.3f, 0.8f);
        ai.Paint3 = new Color(0.9f, 0.9f, 0.9f);
        ai.Paint4 = new Color(0.1f, 0.1f, 0.1f);
        ai.Paint5 = new Color(0.9f, 0.7f, 0.1f);

        // front wheels steer, rear wheels drive; each wheel mesh follows its collider
        WheelCollider[] wheels = new WheelCollider[4];
        for (int i = 0; i < wheels.Length; i++)
        {
            // An even i is left (x -0.8) and an i below 2 is front (z 1.3), so WheelCollider0 is
            // front left and 3 is rear right.
            Vector3 at = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.3f, i < 2 ? 1.3f : -1.3f);
            wheels[i] = Place("WheelCollider" + i, at, car.transform).AddComponent<WheelCollider>();
            Place("WheelMesh" + i, Vector3.zero, car.transform).AddComponent<WheelMeshMover>().wheelcollider = wheels[i];
        }
        ai.SteeringWheels = wheels.Take(2).ToArray();
        ai.PoweredWheels = wheels.Skip(2).ToArray();
        ai.LeftWheelExample = car.transform.Find("WheelMesh0");
        ai.RightWheelExample = car.transform.Find("WheelMesh1");
        return ai;
    }
}
