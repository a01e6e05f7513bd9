/*
 * Builds in code the agent scene and the row of energy cubes. Build makes an empty Active_zone and
 * an inactive Prefabs holder. Under the holder go one node template (four arm children and a text)
 * and, from it, the source and three equipment templates, each carrying named node copies. It then
 * adds the Agent with a CharacterController and an Actor, and wires the Actor's fields to these
 * objects. Create gives each new object its name, parent and world position, and NodeCopy clones
 * the node template with Instantiate and renames the clone.
 */
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Does the editor's part: builds in code the scene that the scripts expect, with the templates under
/// an inactive holder as prefabs and the Actor's fields set as in the inspector.
/// </summary>
public static class SceneBuilder
{
    public static Actor Build()
    {
        GameObject zone = Create("Active_zone", null, Vector3.zero);
        GameObject prefabs = Create("Prefabs", null, Vector3.zero);
        // The inactive holder makes activeInHierarchy false for every template beneath it, so the
        // player loop sends them no FixedUpdate, Start or Update. Copies made with Instantiate
        // keep the template's own active flag, which is true, so they run once placed under active
        // objects.
        prefabs.SetActive(false);

        GameObject node = Node(prefabs.transform);
        GameObject source = Create("Source", prefabs.transform, Vector3.zero);
        // The tests look these nodes up by name with Transform.Find ("node source" and "node"), so
        // renaming them breaks those lookups. With the source at the origin, the world positions
        // given here are also their local positions.
        NodeCopy(node, "node source", Vector3.zero, source.transform);
        NodeCopy(node, "node", new Vector3(1, 0, 0), source.transform);

        // The agent starts half a unit up, and the border test expects y to stay 0.5 after moving.
        GameObject agent = Create("Agent", null, new Vector3(0, 0.5f, 0));
        agent.AddComponent<CharacterController>();
        Actor actor = agent.AddComponent<Actor>();
        actor.node_template = node;
        // Both fields start as the same object. The episode test expects actor.source to be a
        // different object, parented to the active zone, once the first episode has begun.
        actor.source = source;
        actor.source_template = source;
        // Each equipment template has a "geometry" child with a Renderer, which its
        // appliance_check references, plus a node copy under the given name. Show prints the
        // geometry's material colour.
        actor.endpoint_equipment = Equipment("Endpoint_equipment", prefabs.transform, node, "node endpoint", Vector3.zero);
        actor.chain_equipment_a = Equipment("Chain_equipment_a", prefabs.transform, node, "node c-A", Vector3.zero);
        // Piece A's second node lies one unit along z from its first, and piece B's lies one unit
        // along x. The chain test expects north and south arms on A's pair and west and east arms
        // on B's.
        NodeCopy(node, "node c-B", new Vector3(0, 0, 1), actor.chain_equipment_a.transform);
        actor.chain_equipment_b = Equipment("Chain_equipment_b", prefabs.transform, node, "node c-A", Vector3.zero);
        NodeCopy(node, "node c-B", new Vector3(1, 0, 0), actor.chain_equipment_b.transform);
        actor.active_zone = zone;
        actor.text_caption = Create("Caption", null, Vector3.zero).AddComponent<TextMeshProUGUI>();
        // The Agent ends the episode when StepCount reaches MaxStep. The caption test expects the
        // text "/500".
        actor.training = false;
        actor.MaxStep = 500;
        return actor;
    }

    /// <summary>
    /// A "Cubes" parent with a cube at each x; the first holds 100.
    /// </summary>
    public static GameObject BuildCubes(float[] positions)
    {
        GameObject cubes = Create("Cubes", null, Vector3.zero);
        // Cube i is named "cube i" and added in array order, so GetChild(i) is the cube at
        // positions[i]. An empty array gives a Cubes parent with no children.
        for (int i = 0; i < positions.Length; i++)
        {
            GameObject cube = Create("cube " + i, cubes.transform, new Vector3(positions[i], 0, 0));
            cube.AddComponent<Renderer>();
            // Only the first cube gets 100. The Renderer is added so that its colour can be read
            // later.
            cube.AddComponent<energy_cube>().energy = i == 0 ? 100 : 0;
        }

        return cubes;
    }

    static GameObject Create(string name, Transform parent, Vector3 position)
    {
        var gameObject = new GameObject(name);
        // The parent is set before the position, so the position is a world position. A null
        // parent leaves the object at the scene root.
        gameObject.transform.SetParent(parent);
        gameObject.transform.position = position;
        return gameObject;
    }

    static GameObject Node(Transform parent)
    {
        GameObject node = Create("node", parent, Vector3.zero);
        node_control control = node.AddComponent<node_control>();
        control.g_north = Arm("g_north", node);
        control.g_south = Arm("g_south", node);
        control.g_west = Arm("g_west", node);
        control.g_east = Arm("g_east", node);
        control.text = Create("text", node.transform, Vector3.zero).AddComponent<TextMeshPro>();
        return node;
    }

    static GameObject Arm(string name, GameObject node)
    {
        GameObject arm = Create(name, node.transform, Vector3.zero);
        arm.AddComponent<Renderer>();
        return arm;
    }

    static GameObject Equipment(string name, Transform parent, GameObject node, string nodeName, Vector3 nodePosition)
    {
        GameObject equipment = Create(name, parent, Vector3.zero);
        GameObject geometry = Create("geometry", equipment.transform, Vector3.zero);
        geometry.AddComponent<Renderer>();
        equipment.AddComponent<appliance_check>().geometry = geometry;
        NodeCopy(node, nodeName, nodePosition, equipment.transform);
        return equipment;
    }

    static void NodeCopy(GameObject node, string name, Vector3 position, Transform parent)
    {
        // Instantiate names the copy with "(Clone)" appended, so the name is overwritten
        // afterwards.
        Object.Instantiate(node, position, Quaternion.identity, parent).name = name;
    }
}
