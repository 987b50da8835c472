/*
 * Checks what the level's scripts do: looks set by the seed, routes walked both ways and
 * restarted, and braking and steering for the player and the trigger. It also checks recovery of a
 * stray path follower and an overturned car, shadow modes and wheel meshes. The scene lives in
 * Engine's static state, so test parallelism is turned off and each test clears it through Build
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test lays out the example's level and runs it frame by frame, as the game would.
public class LevelTests
{
    /// <summary>
    /// Clearing drops the objects and the Awake and Start records left by an earlier test, which
    /// GameObject.Find and the player loop would otherwise still see.
    /// </summary>
    static TrafficAI[] Build(params string[] seed)
    {
        Engine.Clear();
        return Level.Build(seed);
    }

    /// <summary>
    /// Game time is counted in 0.02 steps: Run(0.04f) is two frames and Run(1) about fifty, because
    /// the float sum can fall just short.
    /// </summary>
    static void Run(float seconds)
    {
        for (float time = 0; time < seconds; time += Time.deltaTime)
        {
            Engine.Frame();
        }
    }

    // the car body's materials: Paint, HeadLights, TailLights
    static Color Emission(TrafficAI car, int material) => car.CarBody.materials[material].GetColor("_EmissionColor");

    /// <summary>
    /// On means the car's HeadLights child object is active.
    /// </summary>
    static bool HeadLightsOn(TrafficAI car) => car.transform.Find("HeadLights").gameObject.activeSelf;

    // runs until the car has had the given number of destinations
    static List<GameObject> Destinations(TrafficAI car, int count)
    {
        List<GameObject> destinations = new List<GameObject>();
        // A destination is added only when it differs from the last one, so a target held over
        // many frames counts once; the 5000-frame cap ends the loop if the car stalls.
        for (int frame = 0; frame < 5000 && destinations.Count < count; frame++)
        {
            Engine.Frame();
            if (destinations.LastOrDefault() != car.DestinationGO)
            {
                destinations.Add(car.DestinationGO);
            }
        }
        return destinations;
    }

    [Fact]
    public void CarLooksFollowTheSeed()
    {
        TrafficAI car = Build("TD2")[0];
        // One frame lets Awake and Start run before the looks are read.
        Engine.Frame();
        Assert.Equal(new Color(1, 1, 1), Emission(car, 1));
        Assert.True(HeadLightsOn(car));
        Assert.Contains(car.CarBody.materials[0].color, new[] { car.Paint1, car.Paint2, car.Paint3, car.Paint4, car.Paint5 });

        car = Build("TD1")[0];
        Engine.Frame();
        Assert.False(HeadLightsOn(car));
        Assert.Equal(default, Emission(car, 1));

        // With no codes, PreCalculate draws TD1 or TD2 (Range(1, 3) gives 1 or 2), and the lights
        // must follow whichever was drawn.
        car = Build()[0];
        Engine.Frame();
        PreCalculate seed = car.FinishedSeed;
        Assert.True(seed.GeneratedSeed);
        string generated = Assert.Single(seed.GeneratedSeedArray);
        Assert.Contains(generated, new[] { "TD1", "TD2" });
        Assert.Equal(generated == "TD2", HeadLightsOn(car));
    }

    [Fact]
    public void OngoingCarWalksItsRouteAndStartsAgain()
    {
        TrafficAI car = Build("TD2")[0];
        Engine.Frame();
        AllWayPoints wayPoints = car.FinishedSeed.GetComponent<AllWayPoints>();
        Assert.Equal(wayPoints.StartingPoints.Concat(wayPoints.AllCarWaypoints.Select(o => o.transform)), car.Waypoints);

        List<GameObject> walked = Destinations(car, car.Waypoints.Length);
        // On the five-point route the car goes to Waypoints 1, 2, 3 and 4, then to 1 again after
        // the teleport back to the start.
        Assert.Equal(car.Waypoints.Skip(1).Append(car.Waypoints[1]).Select(t => t.gameObject), walked);
        Assert.Equal(1, car.WaypointsIndex);
        Assert.Equal(GameObject.Find("Ongoing_Teleport_Spot").transform.position, car.transform.position);
        Assert.True(Vector3.Distance(GameObject.Find("PathFollowerWarp").transform.position, car.Pathfollower.transform.position) < 2);

        // with roaming off, the scene hands the car its route
        TrafficAI placed = Build("TD2")[0];
        placed.IsRoaming = false;
        // The old transforms belong to the cleared scene, so the same names are looked up in the
        // new one.
        placed.Waypoints = car.Waypoints.Select(point => GameObject.Find(point.name).transform).ToArray();
        placed.FailSafePos = GameObject.Find("FailSafePos").transform;
        Assert.Equal(placed.Waypoints.Skip(1).Select(t => t.gameObject), Destinations(placed, placed.Waypoints.Length - 1));
    }

    [Fact]
    public void OncomingCarWalksItsRouteBackward()
    {
        TrafficAI car = Build("TD2")[1];
        Engine.Frame();
        AllWayPoints wayPoints = car.FinishedSeed.GetComponent<AllWayPoints>();
        Assert.Equal(wayPoints.OncomingStartingPoints.Concat(wayPoints.AllOncoming.Select(o => o.transform)), car.Waypoints);

        List<GameObject> walked = Destinations(car, car.Waypoints.Length);
        // Backward, the car goes to Waypoints 3, 2, 1 and 0, then to 4 after the teleport.
        Assert.Equal(car.Waypoints.Take(4).Reverse().Append(car.Waypoints[4]).Select(t => t.gameObject), walked);
        Assert.Equal(car.Waypoints.Length - 1, car.WaypointsIndex);
        Assert.Equal(GameObject.Find("Car_Oncoming_Teleport_Spot").transform.position, car.transform.position);
    }

    [Fact]
    public void CarBrakesForThePlayerAheadAndForItsTrigger()
    {
        TrafficAI car = Build("TD2")[0];
        Run(1);
        GameObject player = GameObject.Find("Player_Human");
        // With the player 8 ahead and the car moving at 10, two frames later every wheel brakes,
        // the tail lights glow (1, 0.2, 0.2) and the speed is under 9.
        player.transform.position = car.transform.position + car.transform.forward * 8;
        Rigidbody body = car.GetComponent<Rigidbody>();
        body.velocity = car.transform.forward * 10;
        Run(0.04f);
        Assert.All(car.PoweredWheels.Concat(car.SteeringWheels), wheel => Assert.True(wheel.brakeTorque > 0));
        Assert.Equal(new Color(1, 0.2f, 0.2f), Emission(car, 2));
        Assert.True(body.velocity.magnitude < 9);

        // An inactive player is missed by GameObject.Find; the tail lights must then be set to (0,
        // 0, 0) with alpha 1, since the default color has alpha 0.
        player.SetActive(false);
        Run(0.04f);
        Assert.Equal(0, car.TestBrakeFloat);
        Assert.Equal(new Color(0, 0, 0), Emission(car, 2));

        // The trigger alone, with no player, must make the car brake.
        car.BrakeTrigger.gameObject.SendMessage("OnTriggerEnter", null);
        Run(0.04f);
        Assert.True(car.TestBrakeFloat > 0);
        car.BrakeTrigger.gameObject.SendMessage("OnTriggerExit", null);
        Run(0.04f);
        Assert.Equal(0, car.TestBrakeFloat);
    }

    [Fact]
    public void CarSteersAwayFromThePlayer()
    {
        float SteerWithPlayerAt(float side)
        {
            TrafficAI car = Build("TD2")[0];
            Run(1);
            // side is the player's offset to the car's right: 2 puts the player right of the path
            // and -2 left, and the assert expects less steer with the player on the right.
            GameObject.Find("Player_Human").transform.position = car.transform.position + car.transform.rotation * new Vector3(side, 0, 8);
            Run(0.2f);
            return car.SteeringWheels[0].steerAngle;
        }
        Assert.True(SteerWithPlayerAt(2) < SteerWithPlayerAt(-2));

        PlayerAvoidence avoidence = Build("TD2")[0].AvoidenceComponent;
        Run(1);
        // With the player this far off, the car is expected to switch avoidance off and leave its
        // readings at 0 and 100.
        GameObject.Find("Player_Human").transform.position = new Vector3(60, 0, 0);
        Run(0.04f);
        Assert.False(avoidence.enabled);
        Assert.Equal(0, avoidence.Angle);
        Assert.Equal(100, avoidence.ObstacleDistance);
    }

    [Fact]
    public void StrayPathFollowerAndOverturnedCarAreRecovered()
    {
        TrafficAI car = Build("TD2")[0];
        GameObject.Find("Player_Human").SetActive(false);
        Vector3 failSafe = GameObject.Find("FailSafePos").transform.position;
        for (int frame = 0; frame < 100 && Vector3.Distance(car.Pathfollower.transform.position, failSafe) >= 4; frame++)
        {
            Engine.Frame();
        }
        Assert.Equal(failSafe, car.Pathfollower.transform.position);

        Run(0.5f);
        // (0, 0, 0.7071, 0.7071) is 90 degrees about z and turns up (0, 1, 0) into (-1, 0, 0), so
        // up.y starts at 0.
        car.transform.rotation = new Quaternion(0, 0, 0.7071f, 0.7071f); // on its side
        Run(2.1f);
        Assert.True(car.transform.up.y > 0.9f);
        // The car must be righted within 2.1 seconds, with its path follower dead ahead: local x
        // is 0 to three decimals.
        Assert.Equal(0, car.transform.InverseTransformPoint(car.Pathfollower.transform.position).x, 3);
    }

    [Fact]
    public void RoomMeshesCastTwoSidedShadows()
    {
        Build("TD2");
        Engine.Frame();
        foreach (MeshRenderer renderer in Object.FindObjectsOfType(typeof(MeshRenderer)))
        {
            // Only RoomParent's children are made two-sided; On is MeshRenderer's default.
            Assert.Equal(renderer.transform.root.name == "RoomParent" ? ShadowCastingMode.TwoSided : ShadowCastingMode.On, renderer.shadowCastingMode);
        }
    }

    [Fact]
    public void WheelMeshesFollowTheirColliders()
    {
        Build("TD2");
        // in reach of both cars all along the road: their steering is set in Update, before the wheel meshes move
        GameObject.Find("Player_Human").transform.position = new Vector3(20, 0, 20);
        Run(2);
        foreach (WheelMeshMover mesh in Object.FindObjectsOfType(typeof(WheelMeshMover)))
        {
            mesh.wheelcollider.GetWorldPose(out Vector3 position, out Quaternion rotation);
            Assert.True(Vector3.Distance(position, mesh.transform.position) < 0.001f);
            // Forward vectors are compared so that the steer angle in the collider's pose is
            // checked too.
            Assert.True(Vector3.Distance(rotation * new Vector3(0, 0, 1), mesh.transform.forward) < 0.001f);
        }
    }
}
