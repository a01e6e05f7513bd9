using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's scene and runs its first frame; keys are held for two frames, as the example's
/// keyboard does. The seed gives two endpoints apart from the source and from each other.
/// </summary>
public abstract class SceneTest : IDisposable
{
    // Seed 1: agent at (-3, -1), source at (1, 0), endpoints at (-1, 2) and (0, -3).
    const int Seed = 1;

    protected readonly Actor actor;
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected SceneTest()
    {
        PlayerLoop.Clear();
        Console.SetOut(log);
        UnityEngine.Random.InitState(Seed);
        actor = SceneBuilder.Build();
        PlayerLoop.RunFrame();
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    protected Vector3 source => actor.source.transform.position;

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.RunFrame();
    }

    protected static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Frames(2);
        Input.SetKey(key, false);
    }

    /// <summary>
    /// Walks the agent by keys toward the spot, x first, pressing space after each move when building;
    /// the grid is 11 wide, so it gives up after that many moves an axis.
    /// </summary>
    protected void Walk(Vector3 to, bool build)
    {
        for (int i = 0; i < 11 && actor.transform.position.x != to.x; i++)
        {
            Press(to.x > actor.transform.position.x ? KeyCode.W : KeyCode.S);
            if (build) Press(KeyCode.Space);
        }

        for (int i = 0; i < 11 && actor.transform.position.z != to.z; i++)
        {
            Press(to.z > actor.transform.position.z ? KeyCode.A : KeyCode.D);
            if (build) Press(KeyCode.Space);
        }
    }

    /// <summary>
    /// Lays nodes from the source to the first target and lets them link.
    /// </summary>
    protected GameObject PowerFirstTarget()
    {
        Walk(source, false);
        Walk(actor.targets[0].transform.position, true);
        Frames(1);
        return actor.targets[0];
    }

    protected node_control NodeAt(float x, float z)
    {
        Transform zone = actor.active_zone.transform;
        for (int i = 0; i < zone.childCount; i++)
        {
            Transform o = zone.GetChild(i);
            for (int c = -1; c < o.childCount; c++)
            {
                Transform t = c < 0 ? o : o.GetChild(c);
                node_control node = t.GetComponent<node_control>();
                if (node != null && t.position.x == x && t.position.z == z) return node;
            }
        }

        return null;
    }

    protected static bool[] Arms(node_control node)
    {
        return new[] { node.g_north.activeSelf, node.g_south.activeSelf, node.g_west.activeSelf, node.g_east.activeSelf };
    }

    protected static Color Colour(GameObject equipment)
    {
        return equipment.GetComponent<appliance_check>().geometry.GetComponent<Renderer>().material.GetColor("_Color");
    }
}
