/*
 * Tests each job of the Actor, one xunit test apiece, using the actor, log and helpers (Walk,
 * Press, Frames, NodeAt, Arms, Colour, PowerFirstTarget, source) inherited from SceneTest. Each
 * test holds keys and runs frames of the PlayerLoop, or calls the Actor directly. It then asserts
 * on positions, names, node energies, arms, colours, rewards, step counts and the captured log
 * text.
 */
using System;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job, run through the scene as the example builds it.
/// </summary>
public class JobTests : SceneTest
{
    [Fact]
    public void EpisodeBeginSpawnsSourceAndEndpointsAndClearsTheOldOnes()
    {
        Transform zone = actor.active_zone.transform;
        // The first episode is expected to give one to three endpoints, and the endpoints and the
        // agent are all expected within -3 to 2 on x and z.
        Assert.InRange(actor.targets.Count, 1, 3);
        foreach (GameObject target in actor.targets)
        {
            Assert.Equal("Endpoint_equipment", target.name);
            Assert.InRange(target.transform.position.x, -3, 2);
            Assert.InRange(target.transform.position.z, -3, 2);
        }

        Assert.InRange(actor.transform.position.x, -3, 2);
        Assert.InRange(actor.transform.position.z, -3, 2);
        Assert.Same(zone, actor.source.transform.parent);
        Assert.Same(actor.source.transform.Find("node source").GetComponent<node_control>(), actor.source_spawn);

        // The next source's node comes at (1, -2); a node of this episode lies next to it, at (2, -2).
        Walk(new Vector3(2, 0, -2), false);
        Press(KeyCode.Space);
        Frames(1);
        GameObject old_source = actor.source;
        // Called directly, EndEpisode resets the step count and reward and runs OnEpisodeBegin at
        // once. The log is cleared afterwards, so only what the next two frames write is checked.
        actor.EndEpisode();
        log.GetStringBuilder().Clear();
        Frames(2);
        // Destroy waits for the end of a frame, and RunFrame then unparents the destroyed object;
        // without the frames above, the old source would still sit in the zone.
        Assert.Null(old_source.transform.parent);
        // The zone must hold only the new endpoints and the new source, so everything else from
        // the old episode must be gone.
        Assert.Equal(actor.targets.Count + 1, zone.childCount);
        Assert.Contains("evaluating", log.ToString());
    }

    [Fact]
    public void HeuristicGivesTheHeldKeysActionEverySecondStep()
    {
        // Each key is paired with the action code it is expected to give: D 2, W 3, A 1, S 4,
        // Space 5, F 6.
        var keys = new[] { (KeyCode.D, 2), (KeyCode.W, 3), (KeyCode.A, 1), (KeyCode.S, 4), (KeyCode.Space, 5), (KeyCode.F, 6) };
        foreach ((KeyCode key, int action) in keys)
        {
            Input.SetKey(key, true);
            // Of two calls in a row with the key held, the first is expected to give 0 and the
            // second the key's code.
            Assert.Equal(new[] { 0, action }, new[] { Heuristic(), Heuristic() });
            Input.SetKey(key, false);
        }

        Assert.Equal(new[] { 0, 0 }, new[] { Heuristic(), Heuristic() });
    }

    int Heuristic()
    {
        // A one-slot discrete buffer, as the Agent builds in FixedUpdate. The slot starts at 0, so
        // 0 comes back whenever Heuristic writes nothing.
        var actions = new ActionBuffers(new int[1]);
        actor.Heuristic(in actions);
        return actions.DiscreteActions[0];
    }

    [Fact]
    public void ActionsMoveThePlaceANodeAndCaptionTheReward()
    {
        Vector3 start = actor.transform.position;
        Press(KeyCode.W);
        Press(KeyCode.A);
        // W and A together move the agent one unit along +x and +z.
        Assert.Equal(start + new Vector3(1, 0, 1), actor.transform.position);

        Press(KeyCode.Space);
        Assert.Equal("node new", NodeAt(start.x + 1, start.z + 1).name);
        // The caption is expected as three lines: the reward rounded to four places, the step
        // count over 500, and the network type.
        Assert.Equal("Sum Reward: " + Math.Round(actor.GetCumulativeReward(), 4) + "\nStep: " + actor.StepCount +
                     "/500\nType: open network", actor.text_caption.text);
    }

    [Fact]
    public void PoweringEveryEndpointEndsTheEpisodeWithTheBonus()
    {
        GameObject first_source = actor.source;
        Walk(source, false);
        // Walk is given true while passing over each endpoint, and false on the way to the source.
        foreach (GameObject target in actor.targets.ToArray()) Walk(target.transform.position, true);
        Frames(1);

        Assert.Contains("cumulative_reward: 1 for of 2 devices", log.ToString());
        Assert.Contains("early finish! bonus: ", log.ToString());
        // The episode has already restarted: a new source, and StepCount back to 0.
        Assert.NotSame(first_source, actor.source);
        Assert.Equal(0, actor.StepCount);

        // Clearing the log confines the "evaluating" check to the first frame after the restart.
        log.GetStringBuilder().Clear();
        Frames(1);
        Assert.Contains("evaluating", log.ToString());
    }

    [Fact]
    public void ObservationsArePositionStepsWithoutBuildingAndNetworkType()
    {
        Press(KeyCode.W);
        var sensor = new VectorSensor();
        actor.CollectObservations(sensor);
        Vector3 position = actor.transform.position;
        // The first two values are x and z divided by 10. The 3 matches the step count of 3 that
        // one press reaches from the scene's start.
        Assert.Equal(new[] { position.x / 10, position.z / 10, 3f, 0f }, sensor.GetObservations());
    }

    [Fact]
    public void EnergyFallsByOneAHopAlongALineOfNodes()
    {
        Vector3 start = source;
        Walk(start, false);
        for (int i = 0; i < 3; i++)
        {
            // Each S press moves one unit toward -x and Space places a node, giving a line of
            // three new nodes west of the source spot.
            Press(KeyCode.S);
            Press(KeyCode.Space);
        }

        Frames(2);
        for (int hop = 0; hop <= 3; hop++)
        {
            node_control node = NodeAt(start.x - hop, start.z);
            // The node at hop h must read 1000 - h in both its energy and its text; for example,
            // the third new node reads 997.
            Assert.Equal(1000 - hop, node.energy);
            Assert.Equal((1000 - hop).ToString(), node.text.text);
        }

        // The line's last node shows its one arm, west, toward the node before it.
        Assert.Equal(new[] { false, false, true, false }, Arms(NodeAt(start.x - 3, start.z)));
    }

    [Fact]
    public void EquipmentIsYellowWhenPoweredAndGrayWhenNot()
    {
        GameObject powered = PowerFirstTarget();
        Frames(1);
        Assert.Equal(Color.yellow, Colour(powered));
        // actor.targets[1] is indexed directly, so the scene must hold at least two endpoints.
        Assert.Equal(Color.gray, Colour(actor.targets[1]));
    }

    [Fact]
    public void CubesSpreadEnergyWithinTheThreshold()
    {
        // After two frames the cubes at 0, 6 and 12 are expected to read 100, 99 and 98, one less
        // per hop. The cube at 30 is expected to stay at 0 and gray.
        Transform cubes = SceneBuilder.BuildCubes(new[] { 0f, 6f, 12f, 30f }).transform;
        Frames(2);
        var energies = new int[4];
        for (int i = 0; i < 4; i++) energies[i] = cubes.GetChild(i).GetComponent<energy_cube>().energy;
        Assert.Equal(new[] { 100, 99, 98, 0 }, energies);
        Assert.Equal(Color.yellow, cubes.GetChild(2).GetComponent<Renderer>().material.GetColor("_Color"));
        Assert.Equal(Color.gray, cubes.GetChild(3).GetComponent<Renderer>().material.GetColor("_Color"));

        // A second source leaves the first one's spread in place.
        cubes.GetChild(3).GetComponent<energy_cube>().energy = 100;
        Frames(1);
        for (int i = 0; i < 4; i++) energies[i] = cubes.GetChild(i).GetComponent<energy_cube>().energy;
        Assert.Equal(new[] { 100, 99, 98, 100 }, energies);
    }
}
