/*
 * Makes each node a grid cell that links to nodes one unit away and carries energy from a source.
 * Every Update snaps the node to integer x and z and relinks its four sides by scanning active
 * objects in the zone and nodes nested one level inside them. Each Update also counts down a touch
 * timer. propagate_energy recursively hands decreasing energy to linked neighbors and marks
 * equipment powered. A node not reached again for a few updates falls back to -1 and unpowers its
 * equipment, while the node named node source restarts propagation on each of its updates.
 */
using Unity.Mathematics;
using UnityEngine;
using TMPro;

public class node_control : MonoBehaviour
{
    /// <summary>
    /// Zone whose children are scanned for neighbors. Start sets it to the parent, or to the
    /// grandparent when the parent is not named Active_zone, as for nodes inside equipment.
    /// </summary>
    public Transform local_container;
    /// <summary>
    /// Side indicators, each shown only while its side is linked and colored by the node's energy.
    /// </summary>
    public GameObject g_north;
    public GameObject g_south;
    public GameObject g_west;
    public GameObject g_east;
    public TextMeshPro text;
    /// <summary>
    /// Neighbor node on each side, rebuilt every Update; null when that side is unlinked.
    /// </summary>
    public GameObject n_con;
    public GameObject s_con;
    public GameObject w_con;
    public GameObject e_con;

    /// <summary>
    /// Link flags for each side, kept in step with the matching *_con fields.
    /// </summary>
    private bool n, s, w, e;

    /// <summary>
    /// -1 means unpowered; each hop lowers energy by 1, starting from 1000 at the source node.
    /// </summary>
    public int energy = -1;
    /// <summary>
    /// propagate_energy sets this to 3 and each Update counts it down; below zero the energy
    /// expires.
    /// </summary>
    public int touch;
    /// <summary>
    /// When set, a node passes energy down at most one side per call.
    /// </summary>
    public bool one_direction_propagation;

    // Start is called before the first frame update
    void Start()
    {
        local_container = transform.parent.transform;
        if (local_container.name != "Active_zone")
        {
            local_container = local_container.transform.parent.transform;
        }

        n_con = null;
        s_con = null;
        w_con = null;
        e_con = null;
        n = false;
        s = false;
        w = false;
        e = false;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 round_position;


        // Snapping x and z to whole numbers at a fixed height lets neighbors be matched at exact
        // offsets with a 0.1 tolerance.
        round_position = transform.position;
        round_position.x = math.round(round_position.x);
        round_position.z = math.round(round_position.z);
        round_position.y = .2f;
        transform.position = round_position;

        Vector3 north_position, south_position, west_position, east_position;

        north_position = transform.position;
        north_position.z += 1;

        south_position = transform.position;
        south_position.z -= 1;

        // East is taken as x - 1 and west as x + 1.
        east_position = transform.position;
        east_position.x -= 1;

        west_position = transform.position;
        west_position.x += 1;

        // Links are rebuilt from scratch each frame, so removed or moved nodes drop out.
        n = false;
        s = false;
        w = false;
        e = false;

        n_con = null;
        s_con = null;
        w_con = null;
        e_con = null;

        // The two nodes inside a chain piece link to each other whatever their positions:
        // north-south in Chain_equipment_a and west-east in Chain_equipment_b.
        if (transform.parent.name == "Chain_equipment_a")
        {
            if (this.name == "node c-A")
            {
                n = true;
                n_con = transform.parent.Find("node c-B").gameObject;
            }
            else
            {
                s = true;
                s_con = transform.parent.Find("node c-A").gameObject;
            }
        }

        if (transform.parent.name == "Chain_equipment_b")
        {
            if (this.name == "node c-A")
            {
                w = true;
                w_con = transform.parent.Find("node c-B").gameObject;
            }
            else
            {
                e = true;
                e_con = transform.parent.Find("node c-A").gameObject;
            }
        }

        // A node found at a matching offset replaces any link already on that side, including the
        // internal chain link, and a later match replaces an earlier one.
        for (int i = 0; i < local_container.childCount; i++)
        {
            var o = local_container.GetChild(i).gameObject;
            // Objects cleared at an episode's end are inactive until destroyed and link to nothing.
            if (o != this.gameObject && o.activeSelf)
            {
                if (o.name.Substring(0, 4) == "node")
                {
                    if (Vector3.Distance(o.transform.position, north_position) < 0.1f)
                    {
                        n = true;
                        n_con = o;
                    }

                    if (Vector3.Distance(o.transform.position, south_position) < 0.1f)
                    {
                        s = true;
                        s_con = o;
                    }

                    if (Vector3.Distance(o.transform.position, west_position) < 0.1f)
                    {
                        w = true;
                        w_con = o;
                    }

                    if (Vector3.Distance(o.transform.position, east_position) < 0.1f)
                    {
                        e = true;
                        e_con = o;
                    }
                }
                else
                {
                    // Objects that are not nodes, such as equipment and the source, are searched
                    // one level down for their own nodes.
                    for (int ix = 0; ix < o.transform.childCount; ix++)
                    {
                        var od = o.transform.GetChild(ix).gameObject;
                        if (od.name.Substring(0, 4) == "node")

                        {
                            if (Vector3.Distance(od.transform.position, north_position) < 0.1f)
                            {
                                n = true;
                                n_con = od;
                            }

                            if (Vector3.Distance(od.transform.position, south_position) < 0.1f)
                            {
                                s = true;
                                s_con = od;
                            }

                            if (Vector3.Distance(od.transform.position, west_position) < 0.1f)
                            {
                                w = true;
                                w_con = od;
                            }

                            if (Vector3.Distance(od.transform.position, east_position) < 0.1f)
                            {
                                e = true;
                                e_con = od;
                            }
                        }
                    }
                }
            }
        }

        this.g_north.SetActive(n);
        this.g_south.SetActive(s);
        this.g_west.SetActive(w);
        this.g_east.SetActive(e);

        // propagate_energy sets touch to 3 and each Update subtracts 1 after this check, so a node
        // not reached again is reset after four updates and its equipment is marked unpowered.
        if (this.touch < 0)
        {
            this.energy = -1;
            this.touch = 0;
            if (this.transform.parent.name == "Chain_equipment_a" || this.transform.parent.name == "Chain_equipment_b" ||
                this.transform.parent.name == "Endpoint_equipment")
            {
                this.transform.parent.gameObject.GetComponent<appliance_check>().power = false;
            }
        }

        if (this.name == "node source")
        {
            // Passing 1001 gives the source 1000, and doing it every frame refreshes touch on
            // every node the wave reaches.
            propagate_energy(1001);
        }


        // Positive energy also marks the parent equipment powered, as propagate_energy does.
        if (this.energy > 0)
        {
            g_north.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.yellow);
            g_south.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.yellow);
            g_west.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.yellow);
            g_east.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.yellow);
            if (transform.parent.name == "Chain_equipment_a" || transform.parent.name == "Chain_equipment_b" ||
                transform.parent.name == "Endpoint_equipment")
            {
                this.transform.parent.gameObject.GetComponent<appliance_check>().power = true;
            }
        }
        else
        {
            g_north.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.gray);
            g_south.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.gray);
            g_west.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.gray);
            g_east.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.gray);
        }


        touch -= 1;

        text.text = energy.ToString();
    }

    /// <summary>
    /// Sets this node to energy_source - 1 and recurses into linked neighbors whose energy is
    /// lower, so a wave only runs downhill and stops at nodes that already hold as much; from the
    /// source's 1000 a chain gets 999, then 998. Sides are tried east, north, south, west, and in
    /// one-direction mode only the first side that qualifies is taken.
    /// </summary>
    public void propagate_energy(int energy_source)
    {
        this.energy = energy_source - 1;
        this.touch = 3;

        if (transform.parent.name == "Chain_equipment_a" || transform.parent.name == "Chain_equipment_b" ||
            transform.parent.name == "Endpoint_equipment")
        {
            this.transform.parent.gameObject.GetComponent<appliance_check>().power = true;
        }

        bool propagate_e = false;
        bool propagate_n = false;
        bool propagate_s = false;
        bool propagate_w = false;

        // In one-direction mode this is cleared after the first side is chosen, which closes the
        // remaining checks.
        bool direction = true;

        if (e && direction && energy > e_con.GetComponent<node_control>().energy)
        {
            propagate_e = true;
            if (one_direction_propagation)
            {
                direction = false;
            }

            // Each neighbor that is fed inherits this node's propagation mode.
            e_con.GetComponent<node_control>().one_direction_propagation = one_direction_propagation;
        }

        if (n && direction && energy > n_con.GetComponent<node_control>().energy)
        {
            propagate_n = true;
            if (one_direction_propagation)
            {
                direction = false;
            }

            n_con.GetComponent<node_control>().one_direction_propagation = one_direction_propagation;
        }

        if (s && direction && energy > s_con.GetComponent<node_control>().energy)
        {
            propagate_s = true;
            if (one_direction_propagation)
            {
                direction = false;
            }

            s_con.GetComponent<node_control>().one_direction_propagation = one_direction_propagation;
        }

        if (w && direction && energy > w_con.GetComponent<node_control>().energy)
        {
            propagate_w = true;
            if (one_direction_propagation)
            {
                direction = false;
            }

            w_con.GetComponent<node_control>().one_direction_propagation = one_direction_propagation;
        }

        // Recursion starts only after every side has been chosen, so energy changes made by deeper
        // calls cannot alter this node's choices.
        if (propagate_e)
        {
            e_con.GetComponent<node_control>().propagate_energy(energy);
        }

        if (propagate_n)
        {
            n_con.GetComponent<node_control>().propagate_energy(energy);
        }

        if (propagate_s)
        {
            s_con.GetComponent<node_control>().propagate_energy(energy);
        }

        if (propagate_w)
        {
            w_con.GetComponent<node_control>().propagate_energy(energy);
        }
    }
}
