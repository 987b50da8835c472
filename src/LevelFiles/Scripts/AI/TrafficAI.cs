/*
 * Drives a wheeled car along a waypoint route by chasing a NavMeshAgent that runs ahead on the
 * navmesh. Start builds the route from the AllWayPoints lists, with starting points first and the
 * remaining waypoints after them. It also looks up the teleport, warp and fail-safe markers by
 * name. Each frame exactly one of Update or LateUpdate calls AIUpdate, depending on distance to
 * the object named Player_Human. AIUpdate advances the waypoint index, steers toward the agent
 * with an offset from PlayerAvoidence, brakes or drives, and holds the agent within 7 units of the
 * car. Oncoming cars walk the route backwards, and either kind is teleported back when it reaches
 * its route end.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using ModTool.Interface;
using System.Linq;

public class TrafficAI : ModBehaviour
{
    /// <summary>
    /// One of these five colours is picked at random in Start for the material named "Paint
    /// (Instance)".
    /// </summary>
    public Color Paint1, Paint2, Paint3, Paint4, Paint5;

    public Renderer CarBody;

    /// <summary>
    /// Only indices 0 and 1 are read, so each of these arrays needs at least two wheels.
    /// </summary>
    public WheelCollider[] PoweredWheels;
    public WheelCollider[] SteeringWheels;

    /// <summary>
    /// The local heights of these two wheel transforms are compared each frame to add roll torque.
    /// </summary>
    public Transform LeftWheelExample;
    public Transform RightWheelExample;

    /// <summary>
    /// When false, Start builds no route, and Waypoints stays unassigned.
    /// </summary>
    public bool IsRoaming = true;
    public int Torque = 3000;
    public float CarDrag = 0.04f;

    public Vector3 destination;
    /// <summary>
    /// The agent the car body chases; the car steers, drives and brakes toward its position.
    /// </summary>
    public NavMeshAgent Pathfollower;
    public PreCalculate FinishedSeed;
    public GameObject DestinationGO;

    public bool IsOncoming = false;

    /// <summary>
    /// Extra steering in degrees added by the avoidance logic, kept within about ±60.
    /// </summary>
    float ObstacleSteering = 0;

    float HeightDifference;

    /// <summary>
    /// Seconds the car has spent tipped over or stalled; past 2 it is turned to face the agent, and
    /// past 5 it resets.
    /// </summary>
    float CarResetTimer;

    void Start()
    {
        // Start looks up this object by name, so a scene without "Precalculate" fails here.
        FinishedSeed = GameObject.Find("Precalculate").GetComponent<PreCalculate>();
        if (CarBody != null)
        {
            for (int i = 0; i < CarBody.materials.Length; i++)
            {
                if (CarBody.materials[i].name == "HeadLights (Instance)" && FinishedSeed.SeedArray.Contains("TD2") || CarBody.materials[i].name == "HeadLights (Instance)" && FinishedSeed.GeneratedSeedArray.Contains("TD2"))
                {
                    CarBody.materials[i].SetColor("_EmissionColor", new Color(1, 1, 1));
                }
                if (CarBody.materials[i].name == "Paint (Instance)")
                {
                    // The integer overload excludes the upper bound, so rand is 0 to 4 and each of
                    // the five paints is equally likely.
                    int rand = Random.Range(0, 5);
                    if (rand == 0) CarBody.materials[i].color = Paint1;
                    if (rand == 1) CarBody.materials[i].color = Paint2;
                    if (rand == 2) CarBody.materials[i].color = Paint3;
                    if (rand == 3) CarBody.materials[i].color = Paint4;
                    if (rand >= 4) CarBody.materials[i].color = Paint5;
                }
            }
        }

        if (FinishedSeed.SeedArray.Contains("TD1") || FinishedSeed.GeneratedSeedArray.Contains("TD1"))
        {
            if (transform.Find("HeadLights") != null)
            {
                transform.Find("HeadLights").gameObject.SetActive(false);
            }
        }

        CarRB = GetComponent<Rigidbody>();

        if (IsRoaming)
        {
            // Parks the agent on itself until AIUpdate gives it a real waypoint once GeneratedSeed
            // is set.
            Pathfollower.destination = Pathfollower.transform.position;
            FinishedSeed = FindObjectOfType(typeof(PreCalculate)) as PreCalculate;

            AWP = GameObject.Find("Precalculate").GetComponent<AllWayPoints>();

            if (!IsOncoming)
            {
                Waypoints = new Transform[AWP.StartingPoints.Length + AWP.AllCarWaypoints.Length];
                TempWaypointsPos = new Transform[AWP.AllCarWaypoints.Length];

                // Wraps a preset index into the route length, e.g. with 3 starting points and 10
                // waypoints, an index of 15 becomes 2.
                WaypointsIndex = (int)Mathf.Repeat(WaypointsIndex, AWP.StartingPoints.Length + AWP.AllCarWaypoints.Length);

                for (int i = 0; i < AWP.AllCarWaypoints.Length; i++)
                {
                    TempWaypointsPos[i] = AWP.AllCarWaypoints[i].GetComponent<Transform>();
                }

                // The route is the starting points followed by the regular waypoints, so index 0
                // is the first starting point.
                AWP.StartingPoints.CopyTo(Waypoints, 0);
                TempWaypointsPos.CopyTo(Waypoints, AWP.StartingPoints.Length);
            }

            else
            {
                Waypoints = new Transform[AWP.OncomingStartingPoints.Length + AWP.AllOncoming.Length];
                TempOncomingWaypointsPos = new Transform[AWP.AllOncoming.Length];

                WaypointsIndex = (int)Mathf.Repeat(WaypointsIndex, AWP.OncomingStartingPoints.Length + AWP.AllOncoming.Length);

                for (int i = 0; i < AWP.AllOncoming.Length; i++)
                {
                    TempOncomingWaypointsPos[i] = AWP.AllOncoming[i].GetComponent<Transform>();
                }

                AWP.OncomingStartingPoints.CopyTo(Waypoints, 0);
                TempOncomingWaypointsPos.CopyTo(Waypoints, AWP.OncomingStartingPoints.Length);
            }

            if (!IsOncoming)
            {
                TeleportSpot = GameObject.Find("Ongoing_Teleport_Spot").transform;
                PathWarp = GameObject.Find("PathFollowerWarp").transform;
                FailSafePos = GameObject.Find("FailSafePos").transform;
            }

            else
            {
                TeleportSpot = GameObject.Find("Car_Oncoming_Teleport_Spot").transform;
                PathWarp = GameObject.Find("CarOncomingPathFollowerWarp").transform;
                FailSafePos = GameObject.Find("OncomingFailSafePos").transform;
            }
        }

        // Set after Start has fetched the Rigidbody; the default puts the centre of mass 0.5 units
        // above the car's origin.
        CarRB.centerOfMass = MassCenter;
    }

    /// <summary>
    /// Position in Waypoints of the waypoint the agent is sent to; it rises for ongoing cars and
    /// falls for oncoming ones.
    /// </summary>
    public int WaypointsIndex = 0;
    public Transform[] Waypoints;

    AllWayPoints AWP;
    Transform[] TempWaypointsPos;
    Transform[] TempOncomingWaypointsPos;

    public Transform TeleportSpot;
    public Transform PathWarp;
    public LayerMask HitLayers;

    /// <summary>
    /// Seconds since spawn; it drives the snap phase (under 0.3) and the settle phase (0.3 to
    /// 0.45), and stops growing after that.
    /// </summary>
    float CalibrationTime = 0;
    /// <summary>
    /// Time spent within 10 units of the current waypoint; after 2 seconds the waypoint counts as
    /// reached even if it is never touched.
    /// </summary>
    float NextCheckpointTimer = 0;
    float DistanceFromWaypoint;

    float SmoothBraking;

    public Transform FailSafePos;
    Transform Player;

    Rigidbody CarRB;

    bool tempstop = false;

    public float TestBrakeFloat;
    bool Braking = false;

    public CarTriggers BrakeTrigger;
    /// <summary>
    /// Ensures the fail-safe warp happens once per visit; it is cleared only when the agent is more
    /// than 4.1 units away.
    /// </summary>
    bool NearFailSafe = false;

    public PlayerAvoidence AvoidenceComponent;

    /// <summary>
    /// True when AIUpdate should run from LateUpdate instead of Update.
    /// </summary>
    bool LateAI = false;
    public Vector3 MassCenter = new Vector3(0, 0.5f, 0);

    void Update()
    {
        if(GameObject.Find("Player_Human") != null)
        {
            Player = GameObject.Find("Player_Human").transform;

            // Beyond 50 units the avoidance values are reset to a harmless state, angle 0 and
            // distance 100, so AIUpdate neither steers around nor brakes for stale obstacles.
            if (Vector3.Distance(Player.position, transform.position) > 50)
            {
                AvoidenceComponent.Angle = 0;
                AvoidenceComponent.ObstacleDistance = 100;
                AvoidenceComponent.enabled = false;
            }

            else
            {
                AvoidenceComponent.enabled = true;
            }

            // Within 40 units AIUpdate runs in Update, otherwise in LateUpdate. Between 40 and 50
            // units avoidance stays on but the update runs late.
            if (Vector3.Distance(Player.position, transform.position) < 40)
            {
                AIUpdate();
                LateAI = false;
            }

            else
            {
                LateAI = true;
            }
        }

        else
        {
            LateAI = true;
        }
    }

    void LateUpdate()
    {
        if (LateAI)
        {
            AIUpdate();
        }
    }

    void AIUpdate()
    {
        // Wraps the index into range before any array access, e.g. an index of 13 with 13
        // waypoints becomes 0.
        WaypointsIndex = (int)Mathf.Repeat(WaypointsIndex, Waypoints.Length);

        if (Vector3.Distance(Pathfollower.transform.position, Waypoints[WaypointsIndex].position) < 10)
        {
            NextCheckpointTimer += Time.deltaTime * Time.timeScale;
        }

        // Advances when the agent is within 3 units or has lingered near the waypoint for over 2
        // seconds. At the route end (last index for ongoing, 0 for oncoming) nothing changes, and
        // the timer keeps running.
        if (Vector3.Distance(Pathfollower.transform.position, Waypoints[WaypointsIndex].position) < 3 || NextCheckpointTimer > 2)
        {
            if (!IsOncoming && WaypointsIndex != Waypoints.Length - 1)
            {
                WaypointsIndex++;
                NextCheckpointTimer = 0;
            }

            else if (IsOncoming && WaypointsIndex != 0)
            {
                WaypointsIndex--;
                NextCheckpointTimer = 0;
            }
        }

        if (!IsOncoming)
        {
            if (Vector3.Distance(Pathfollower.transform.position, Waypoints[Waypoints.Length - 1].position) < 4)
            {
                // Once the end is reached, the car is placed at TeleportSpot, the agent is warped
                // to PathWarp, the car gets 5 units/s along the spot's forward axis, and the index
                // ends at 1.
                if (WaypointsIndex == Waypoints.Length - 1)
                {
                    WaypointsIndex = 0;

                    tempstop = true;

                    transform.position = TeleportSpot.position;
                    transform.rotation = TeleportSpot.rotation;

                    Pathfollower.Warp(PathWarp.position);

                    if (tempstop)
                    {
                        CarRB.velocity = TeleportSpot.forward * 5;
                        tempstop = false;
                    }

                    WaypointsIndex++;
                }
            }
        }

        else
        {
            // Oncoming cars restart at the last waypoint whenever the agent comes within 4 units
            // of the first one, whatever the current index.
            if (Vector3.Distance(Pathfollower.transform.position, Waypoints[0].position) < 4)
            {
                tempstop = true;
                WaypointsIndex = Waypoints.Length - 1;

                transform.position = TeleportSpot.position;
                transform.rotation = TeleportSpot.rotation;

                Pathfollower.Warp(PathWarp.position);

                if (tempstop)
                {
                    CarRB.velocity = TeleportSpot.forward * 5;
                    tempstop = false;
                }
            }
        }

        DistanceFromWaypoint = Vector3.Distance(Pathfollower.transform.position, Waypoints[WaypointsIndex].position);

        // Clamped before this frame's change, so the value can exceed ±60 by one step; the steer
        // angle below is clamped again.
        ObstacleSteering = Mathf.Clamp(ObstacleSteering, -60, 60);

        // An obstacle 1 to 10 units away, slightly left (−30 to 0 degrees), pushes the steering
        // left at 120 degrees per second. At 60 fps that is 2 degrees per frame, hitting the 60
        // limit in about half a second.
        if (AvoidenceComponent.Angle > -30 && AvoidenceComponent.Angle < 0 && AvoidenceComponent.ObstacleDistance > 1 && AvoidenceComponent.ObstacleDistance < 10) 
        {
            ObstacleSteering -= Time.deltaTime * 120 * Time.timeScale;
        }

        else if (AvoidenceComponent.Angle > 0 && AvoidenceComponent.Angle < 30 && AvoidenceComponent.ObstacleDistance > 1 && AvoidenceComponent.ObstacleDistance < 10)
        {
            ObstacleSteering += Time.deltaTime * 120 * Time.timeScale;
        }

        // An obstacle outside ±30 degrees or beyond 10 units clears the offset. An angle of
        // exactly 0 or a distance of 1 or less keeps the last value.
        if (AvoidenceComponent.Angle < -30 || AvoidenceComponent.Angle > 30 || AvoidenceComponent.ObstacleDistance > 10)
        {
            ObstacleSteering = 0;
        }

        Vector3 target = Pathfollower.transform.position;
        Vector3 relativePoint = transform.InverseTransformPoint(target);
        // Heading to the agent in the car's own frame, positive to the right. An agent at local
        // (1, 0, 1) gives 45 degrees, and with an obstacle offset of −20 the wheels aim at 25.
        float angle = Mathf.Atan2(relativePoint.x, relativePoint.z) * Mathf.Rad2Deg;
        angle = Mathf.Clamp(angle, -60f, 60f);

        // Steering turns toward its target at most 250 degrees per second, so sudden heading
        // changes are smoothed.
        SteeringWheels[0].steerAngle = Mathf.MoveTowards(SteeringWheels[0].steerAngle, Mathf.Clamp(angle + ObstacleSteering, -60, 60), Time.deltaTime * 250 * Time.timeScale);
        SteeringWheels[1].steerAngle = Mathf.MoveTowards(SteeringWheels[1].steerAngle, Mathf.Clamp(angle + ObstacleSteering, -60, 60), Time.deltaTime * 250 * Time.timeScale);

        // Gap between car and agent, used to scale motor torque.
        float DistanceToDestination = Vector3.Distance(Pathfollower.transform.position, transform.position);

        SmoothBraking = Mathf.Clamp(SmoothBraking, 0, 10000);

        // Brakes for an obstacle within ±5 degrees and closer than 15 units, or while BrakeTrigger
        // is active.
        if ((AvoidenceComponent.Angle > -5 && AvoidenceComponent.Angle < 5 && AvoidenceComponent.ObstacleDistance < 15) || (BrakeTrigger.TriggerActivated))
        {
            // Brake torque ramps up at 8000 per second and reaches the 10000 cap after 1.25
            // seconds. Velocity is also cut to 85% every frame, so the effect depends on frame
            // rate.
            SmoothBraking += Time.deltaTime * 8000 * Time.timeScale;
            CarRB.velocity = CarRB.velocity * 0.85f;
            Braking = true;

            if (CarBody != null)
            {
                for (int i = 0; i < CarBody.materials.Length; i++)
                {
                    if (CarBody.materials[i].name == "TailLights (Instance)")
                    {
                        CarBody.materials[i].SetColor("_EmissionColor", new Color(1, 0.2f, 0.2f));
                    }
                }
            }
        }

        else
        {
            if (CarBody != null)
            {
                for (int i = 0; i < CarBody.materials.Length; i++)
                {
                    if (CarBody.materials[i].name == "TailLights (Instance)")
                    {
                        CarBody.materials[i].SetColor("_EmissionColor", new Color(0, 0, 0));
                    }
                }
            }

            Braking = false;
            SmoothBraking = 0;

            // Pull toward the agent grows with the square of the gap, e.g. a gap of 5 units adds 5
            // × 5 × 0.003 = 0.075 units/s of velocity per call.
            CarRB.AddForce((Pathfollower.transform.position - transform.position) * Vector3.Distance(Pathfollower.transform.position, transform.position) * 0.003f, ForceMode.VelocityChange);


            // Both paths use the same formula: full torque once the gap reaches 1 unit, less 10
            // per unit of speed. With Torque 3000, a 0.5 gap and 20 units/s, that gives 1500 − 200
            // = 1300.
            if (!LateAI)
            {
                PoweredWheels[0].motorTorque = Torque * Mathf.Clamp(DistanceToDestination, 0, 1) - CarRB.velocity.magnitude * 10;
                PoweredWheels[1].motorTorque = Torque * Mathf.Clamp(DistanceToDestination, 0, 1) - CarRB.velocity.magnitude * 10;
            }

            else
            {
                PoweredWheels[0].motorTorque = Torque * Mathf.Clamp(DistanceToDestination, 0, 1) - CarRB.velocity.magnitude * 10;
                PoweredWheels[1].motorTorque = Torque * Mathf.Clamp(DistanceToDestination, 0, 1) - CarRB.velocity.magnitude * 10;
            }
        }

        // Drag grows with speed, e.g. 20 units/s × 0.04 gives a drag of 0.8.
        CarRB.drag = CarRB.velocity.magnitude * CarDrag;

        // Outside a braking frame SmoothBraking was reset to 0, so all four wheels are released.
        PoweredWheels[0].brakeTorque = Mathf.Clamp(SmoothBraking, 0, 10000);
        PoweredWheels[1].brakeTorque = Mathf.Clamp(SmoothBraking, 0, 10000);
        SteeringWheels[0].brakeTorque = Mathf.Clamp(SmoothBraking, 0, 10000);
        SteeringWheels[1].brakeTorque = Mathf.Clamp(SmoothBraking, 0, 10000);

        TestBrakeFloat = PoweredWheels[0].brakeTorque;
        // A positive value means the left wheel sits higher than the right; the roll torque below
        // is scaled by −5 times this value.
        HeightDifference = LeftWheelExample.localPosition.y - RightWheelExample.localPosition.y;

        if (!LateAI)
        {
            CarRB.AddTorque(transform.up * 3000 * SteeringWheels[0].steerAngle, ForceMode.Force); //Adding turning torque
            CarRB.AddRelativeTorque(0, 0, HeightDifference * -5, ForceMode.VelocityChange); //Adding left/right torque when turning
        }

        else
        {
            CarRB.AddTorque(transform.up * 3000 * SteeringWheels[0].steerAngle, ForceMode.Force); //Adding turning torque
            CarRB.AddRelativeTorque(0, 0, HeightDifference * -5, ForceMode.VelocityChange); //Adding left/right torque when turning
        }

        if (!IsOncoming)
        {
            DestinationGO = Waypoints[WaypointsIndex].gameObject;
        }

        else
        {
            DestinationGO = Waypoints[WaypointsIndex].gameObject;
        }

        // On first approach within 4 units the agent is warped exactly onto FailSafePos. The
        // 0.1-unit gap before the flag clears keeps it from warping again every frame.
        if (Vector3.Distance(Pathfollower.transform.position, FailSafePos.position) < 4 && !NearFailSafe)
        {
            NearFailSafe = true;
            Pathfollower.Warp(FailSafePos.position);
        }

        else if (Vector3.Distance(Pathfollower.transform.position, FailSafePos.position) > 4.1)
        {
            NearFailSafe = false;
        }

        if (CalibrationTime > 0.3f)
        {
            // Holds the agent back: if it gets more than 7 units ahead it stops until the car
            // catches up, then moves at 80 × timeScale.
            if (Vector3.Distance(Pathfollower.transform.position, transform.position) > 7)
            {
                Pathfollower.speed = 0;
                Pathfollower.velocity = Vector3.zero;
            }
            else
            {
                Pathfollower.speed = 80 * Time.timeScale;
            }
        }

        // Waypoint targets are handed to the agent only once PreCalculate reports GeneratedSeed.
        if (FinishedSeed.GeneratedSeed)
        {
            destination = Waypoints[WaypointsIndex].position;
            Pathfollower.destination = destination;
        }

        // For the first 0.3 seconds the car is held 1 unit above the agent with the agent's
        // rotation and no velocity, so it starts on the path.
        if (CalibrationTime < 0.3f)
        {
            transform.rotation = Pathfollower.transform.rotation;
            transform.position = new Vector3(Pathfollower.transform.position.x, Pathfollower.transform.position.y + 1, Pathfollower.transform.position.z);
            CarRB.velocity = new Vector3(0, 0, 0);
            Pathfollower.speed = 60;
            CalibrationTime += Time.deltaTime * Time.timeScale;

        }

        if (CalibrationTime > 0.3f && CalibrationTime < 0.45f)
        {
            // Copies only the y component of the agent's quaternion into the car's rotation,
            // keeping x, z and w.
            transform.rotation = new Quaternion(transform.rotation.x, Pathfollower.transform.rotation.y, transform.rotation.z,
                transform.rotation.w);
            CalibrationTime += Time.deltaTime * Time.timeScale;
            CarRB.angularVelocity = new Vector3(CarRB.angularVelocity.x * 0.1f, CarRB.angularVelocity.y *0.1f, CarRB.angularVelocity.z * 0.1f);
            BrakeTrigger.TriggerActivated = false;
            AvoidenceComponent.enabled = true;
        }

        // eulerAngles runs from 0 to 360, so a value between 45 and 315 on x or z means the car is
        // tilted more than 45 degrees from upright.
        if (transform.eulerAngles.x > 45 && transform.eulerAngles.x < 315 || transform.eulerAngles.z > 45 && transform.eulerAngles.z < 315)
        {
            CarResetTimer += Time.deltaTime * Time.timeScale;
        }

        else if (CarRB.velocity.magnitude < 1 && !BrakeTrigger.TriggerActivated && !Braking)
        {
            CarResetTimer += Time.deltaTime * Time.timeScale;
        }

        // Past 2 seconds the timer keeps rising on its own, and the car is turned to face the
        // agent every frame until it passes 5 and resets.
        if (CarResetTimer > 2)
        {
            CarResetTimer += Time.deltaTime * Time.timeScale;
            transform.LookAt(Pathfollower.transform.position);
        }

        if (CarResetTimer > 5)
        {
            CarResetTimer = 0;
        }
    }
}
