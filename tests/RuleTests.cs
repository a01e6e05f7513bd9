/*
 * Checks, one xunit test apiece, the placement, border, stop, reward, one-direction, chain and
 * cut-off rules, with the same SceneTest helpers as JobTests. Some tests press keys through the
 * PlayerLoop. Others change scene objects directly (a node's position, a node_control flag,
 * Instantiate of the chain templates) and then run frames before asserting.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
public class RuleTests : SceneTest
{
    [Fact]
    public void ANodeOnATakenSpotIsRefused()
    {
        Press(KeyCode.Space);
        Press(KeyCode.Space);
        Transform zone = actor.active_zone.transform;
        // Two presses on one spot add only one node, so the zone holds the targets, the source and
        // that one node.
        Assert.Equal(actor.targets.Count + 2, zone.childCount);
    }

    [Fact]
    public void TheAgentStopsOneStepPastTheBorder()
    {
        // At (5, 5), W and A point farther out, and at (-5, -5) so do S and D. Each time the
        // position must stay unchanged, with y still 0.5.
        Walk(new Vector3(5, 0, 5), false);
        Press(KeyCode.W);
        Press(KeyCode.A);
        Assert.Equal(new Vector3(5, 0.5f, 5), actor.transform.position);
        Walk(new Vector3(-5, 0, -5), false);
        Press(KeyCode.S);
        Press(KeyCode.D);
        Assert.Equal(new Vector3(-5, 0.5f, -5), actor.transform.position);
    }

    [Fact]
    public void StopIsIgnoredUpToStepTwenty()
    {
        GameObject first_source = actor.source;
        Press(KeyCode.F);
        // The first press ends after the third step, and F there must not stop anything.
        Assert.Equal(3, actor.StepCount);
        Frames(18);
        // After 18 more frames the count is 21, so this F falls past step twenty. It must end the
        // episode, reset StepCount to 0 and bring a new source.
        Press(KeyCode.F);
        Assert.Equal(0, actor.StepCount);
        Assert.NotSame(first_source, actor.source);
    }

    [Fact]
    public void EachStepCostsAndAnEvaluationIsAddedOnlyWhenItChanges()
    {
        PowerFirstTarget();
        // One of two endpoints powered gives a share of 0.5.
        Assert.Contains("cumulative_reward: 0.5 for of 2 devices", log.ToString());
        // The reward is the share minus 0.01 per step; at step 30, for example, 0.5 - 0.3 = 0.2.
        Assert.Equal(0.5 - 0.01 * actor.StepCount, actor.GetCumulativeReward(), 4);

        // A refused placement evaluates again; the same share adds nothing.
        Press(KeyCode.Space);
        Frames(1);
        Assert.Equal(0.5 - 0.01 * actor.StepCount, actor.GetCumulativeReward(), 4);
    }

    [Fact]
    public void OneDirectionModeFeedsOnlyTheFirstOfEastNorthSouthWest()
    {
        Vector3 start = source;
        Walk(start, false);
        Press(KeyCode.S);
        Press(KeyCode.Space);
        // The flag is set on the source's node after the line is built, and six frames follow. The
        // placed node at -x must keep 999, while the source's "node" at +1 x must drop to -1.
        actor.source_spawn.one_direction_propagation = true;
        Frames(6);
        Assert.Equal(999, NodeAt(start.x - 1, start.z).energy);
        Assert.Equal(-1, actor.source.transform.Find("node").GetComponent<node_control>().energy);
    }

    [Fact]
    public void AChainPiecesTwoNodesAreLinked()
    {
        Transform zone = actor.active_zone.transform;
        GameObject a = Object.Instantiate(actor.chain_equipment_a, new Vector3(10, 0, 10), Quaternion.identity, zone);
        // Instantiate appends "(Clone)", so each copy gets back its template's plain name.
        a.name = "Chain_equipment_a";
        GameObject b = Object.Instantiate(actor.chain_equipment_b, new Vector3(-10, 0, -10), Quaternion.identity, zone);
        b.name = "Chain_equipment_b";
        Frames(1);
        // Each of the four nodes must show exactly one arm, in the order north, south, west, east.
        Assert.Equal(new[] { true, false, false, false }, Arms(a.transform.Find("node c-A").GetComponent<node_control>()));
        Assert.Equal(new[] { false, true, false, false }, Arms(a.transform.Find("node c-B").GetComponent<node_control>()));
        Assert.Equal(new[] { false, false, true, false }, Arms(b.transform.Find("node c-A").GetComponent<node_control>()));
        Assert.Equal(new[] { false, false, false, true }, Arms(b.transform.Find("node c-B").GetComponent<node_control>()));
    }

    [Fact]
    public void ANodeCutOffLosesItsEnergyAndUnpowersItsEquipment()
    {
        GameObject target = PowerFirstTarget();
        appliance_check appliance = target.GetComponent<appliance_check>();
        node_control endpoint = target.transform.Find("node endpoint").GetComponent<node_control>();
        Vector3 end = target.transform.position;
        // The node just before the endpoint is one unit back toward the source, along z if the
        // endpoint's z differs from the source's, otherwise along x. For example, an endpoint at
        // (2, 0, -1) with the source at (0, 0, 1) gives (2, 0, 0).
        Vector3 before = end.z != source.z
            ? new Vector3(end.x, 0, end.z - System.Math.Sign(end.z - source.z))
            : new Vector3(end.x - System.Math.Sign(end.x - source.x), 0, end.z);

        NodeAt(before.x, before.z).transform.position = new Vector3(10, 0, 10);
        Frames(1);
        // The equipment is still powered one frame after the cut. After five more frames the
        // endpoint must read -1 and the equipment must be unpowered.
        Assert.True(appliance.power);
        Frames(5);
        Assert.Equal(-1, endpoint.energy);
        Assert.False(appliance.power);
    }
}
