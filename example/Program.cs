/*
 * Drives the scene from the command line and prints what it shows. With "cubes" as the first
 * argument, the remaining arguments become x positions for a row of cubes. Two frames then run,
 * and each cube's energy and colour are printed. Otherwise the agent scene is built, one frame
 * runs and the state is printed. After that, each line read from standard input is played key by
 * key until input ends. Show, ShowNode and ColourName turn the caption, positions, node arms and
 * material colours into text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Does the engine's part: runs the player loop a frame at a time, with keyboard play from standard
/// input, and prints what a screen would show.
/// </summary>
public static class Program
{
    /// <summary>
    /// Maps each typed character to the key it holds, with a space standing for KeyCode.Space. Any
    /// other character in a line is skipped.
    /// </summary>
    static readonly Dictionary<char, KeyCode> Keys = new Dictionary<char, KeyCode>
    {
        { 'w', KeyCode.W }, { 'a', KeyCode.A }, { 's', KeyCode.S }, { 'd', KeyCode.D }, { ' ', KeyCode.Space }, { 'f', KeyCode.F }
    };

    public static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "cubes")
        {
            var positions = new float[args.Length - 1];
            // Parsing uses the invariant culture, so a decimal point works on any locale. A
            // non-numeric argument makes float.Parse throw, which ends the run. For example,
            // "cubes 0 6" gives the positions {0, 6}.
            for (int i = 1; i < args.Length; i++) positions[i - 1] = float.Parse(args[i], CultureInfo.InvariantCulture);
            Transform cubes = SceneBuilder.BuildCubes(positions).transform;
            // The cube test also runs two frames before it reads energies of 100, 99, 98 and 0 for
            // cubes at 0, 6, 12 and 30.
            PlayerLoop.RunFrame();
            PlayerLoop.RunFrame();
            for (int i = 0; i < cubes.childCount; i++)
            {
                Transform cube = cubes.GetChild(i);
                Console.WriteLine("cube x " + cube.position.x + ": " + cube.GetComponent<energy_cube>().energy + " " +
                                  ColourName(cube.GetComponent<Renderer>().material));
            }

            return;
        }

        Actor actor = SceneBuilder.Build();
        PlayerLoop.RunFrame();
        Show(actor);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // An empty line advances one frame with no key held. A non-empty line with no known
            // key runs no frame but still prints.
            if (line.Length == 0) PlayerLoop.RunFrame();
            foreach (char c in line)
            {
                if (!Keys.TryGetValue(c, out KeyCode key)) continue;
                // The heuristic reads the keys every second step, so a key is held for two frames.
                Input.SetKey(key, true);
                PlayerLoop.RunFrame();
                PlayerLoop.RunFrame();
                // Each key is released after its two frames, so the keys in one line act one after
                // another, never together.
                Input.SetKey(key, false);
            }

            Show(actor);
        }
    }

    /// <summary>
    /// Prints a separator, the caption, and the agent's x and z. It then prints each direct child
    /// of the active zone with its position and, if it has an appliance_check, its equipment
    /// colour. Node lines follow for that child and for its direct children; grandchildren are not
    /// visited.
    /// </summary>
    static void Show(Actor actor)
    {
        Console.WriteLine("----");
        Console.WriteLine(actor.text_caption.text);
        Console.WriteLine("agent x " + actor.transform.position.x + " z " + actor.transform.position.z);
        Transform zone = actor.active_zone.transform;
        for (int i = 0; i < zone.childCount; i++)
        {
            Transform o = zone.GetChild(i);
            appliance_check appliance = o.GetComponent<appliance_check>();
            Console.WriteLine(o.name + " x " + o.position.x + " z " + o.position.z +
                              (appliance == null ? "" : " " + ColourName(appliance.geometry.GetComponent<Renderer>().material)));
            ShowNode(o);
            for (int c = 0; c < o.childCount; c++) ShowNode(o.GetChild(c));
        }
    }

    static void ShowNode(Transform o)
    {
        node_control node = o.GetComponent<node_control>();
        if (node == null) return;
        // Only arms whose GameObject is active are named, always in the order north, south, west,
        // east. With none active, the ", arms" part is left out.
        string arms = (node.g_north.activeSelf ? " north" : "") + (node.g_south.activeSelf ? " south" : "") +
                      (node.g_west.activeSelf ? " west" : "") + (node.g_east.activeSelf ? " east" : "");
        Console.WriteLine("  " + o.name + ": " + node.text.text + (arms.Length == 0 ? "" : ", arms" + arms));
    }

    static string ColourName(Material material)
    {
        // Comparison is exact on all four channels, so only the exact yellow and gray values are
        // named. A material never given "_Color" returns an all-zero colour here and prints "no
        // colour".
        Color colour = material.GetColor("_Color");
        if (colour.Equals(Color.yellow)) return "yellow";
        return colour.Equals(Color.gray) ? "gray" : "no colour";
    }
}
