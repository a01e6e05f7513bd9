/*
 * Drives an ML-Agents agent that walks a small grid and places wiring nodes so that a power source
 * reaches randomly placed equipment. OnEpisodeBegin clears the zone under active_zone and spawns
 * the source and the targets. OnActionReceived moves the agent, places nodes through Place_node
 * and scores the layout with Evaluate, which pushes energy from the source's node and counts
 * powered targets. Spawning and placement both use is_empty to keep objects apart. Heuristic maps
 * keys to the same discrete actions.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using TMPro;
using Random = UnityEngine.Random;

public class Actor : Agent
{
    public GameObject chain_equipment_a;
    public GameObject chain_equipment_b;
    public GameObject endpoint_equipment;
    public GameObject node_template;
    public GameObject source;
    public GameObject source_template;
    public node_control source_spawn;

    /// <summary>
    /// Sets the target kind, the target count and spacing, whether nodes pass energy down one side
    /// only, and whether Evaluate also counts the source's return node.
    /// </summary>
    public int network_type = 0; // type 1: open network, type 2:closed network
    CharacterController controller;
    private int block_pocket;
    public GameObject active_zone;
    private Transform container;
    public List<GameObject> targets;
    /// <summary>
    /// Half-width of the play area: spawn coordinates are drawn from -(border-1) up to border-2,
    /// and a move is refused once the agent is already beyond ±border.
    /// </summary>
    private int border = 4;
    private int being_built_index = -1;
    public TextMeshProUGUI text_caption;
    public bool training;
    /// <summary>
    /// Counts actions since the last placement attempt; zero means the layout is scored on the next
    /// action.
    /// </summary>
    private int steps_without_building;
    /// <summary>
    /// Last score that was rewarded, so an unchanged layout is not rewarded again.
    /// </summary>
    private float previous_eval;
    /// <summary>
    /// Call counter that makes Heuristic read keys only on alternate calls.
    /// </summary>
    private int action_time;


    public override void Initialize()
    {
        this.controller = GetComponent<CharacterController>();
        // Every spawned object is parented here, so clearing, spacing checks and node linking all
        // scan its children.
        container = active_zone.transform;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        // Agent position
        sensor.AddObservation(transform.position.x / 10);
        sensor.AddObservation(transform.position.z / 10);

        // Raw count, not scaled like the position.
        sensor.AddObservation(steps_without_building);
        // Maps network type 1 or 2 to 0 or 1.
        sensor.AddObservation(network_type - 1);
    }


    public override void OnEpisodeBegin()
    {
        // Integer Random.Range excludes its upper bound, so this draws 1 or 2; the next line
        // overrides it, so every episode is an open network.
        network_type = Random.Range(1, 3);
        network_type = 1; // for debbug the agent and the learning process
        targets = new List<GameObject>();
        steps_without_building = 0;
        previous_eval = 0f;


        int input_x, input_z;

        // With border 4 these integer draws fall in -3..2; the agent keeps its height.
        input_x = Random.Range(-(border - 1), border - 1);
        input_z = Random.Range(-(border - 1), border - 1);
        transform.position = new Vector3(input_x, transform.position.y, input_z);

        // clear scene
        for (int i = 0; i < container.childCount; i++)
        {
            var child = container.GetChild(i);
            // Destroy takes effect later in the frame, so children are deactivated first; is_empty
            // and node_control skip inactive objects, so the old layout does not block the new
            // one.
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }

        input_x = Random.Range(-(border - 1), border - 1);
        input_z = Random.Range(-(border - 1), border - 1);
        // The source is placed without a spacing check and before the targets, so targets avoid it
        // through is_empty.
        source = Instantiate(source_template, new Vector3(input_x, 0, input_z), Quaternion.identity, container);

        // A budget of failed placements shared by all targets; when it reaches zero the loop stops
        // and the episode runs with fewer targets.
        int retrys = 20000;
        int nr_targets = 1;
        float minimum_distance = 1f;

        if (network_type == 1)
        {
            // Open network: 1 to 3 endpoints, each at least 1 unit from other objects.
            nr_targets = Random.Range(1, 4);

        }

        if (network_type == 2)
        {
            // Closed network: 1 or 2 chain pieces, each at least 2 units from other objects.
            nr_targets = Random.Range(1, 3);
            minimum_distance = 2f;
        }

        for (int ti = 0; ti < nr_targets; ti++)
        {
            input_x = Random.Range(-(border - 1), border - 1);
            input_z = Random.Range(-(border - 1), border - 1);
            Vector3 location = new Vector3(input_x, 0, input_z);
            int type;


            // 1 picks Chain_equipment_a and 2 picks Chain_equipment_b; only closed networks use
            // it.
            type = Random.Range(1, 3);

            if (is_empty(location, minimum_distance))
            {
                bool do_add = true;
                if (network_type == 2)
                {
                    // A new piece is rejected when a piece of the same kind already lies within 3
                    // units along z, whatever the x distance; each conflict repeats the iteration
                    // and spends a retry.
                    foreach (GameObject target in targets)
                    {
                        if ((type == 1) && (target.gameObject.name == "Chain_equipment_a") &&

                            Math.Abs(target.transform.position.z - location.z) < 3f)

                        {
                            do_add = false;
                            ti -= 1;
                            retrys--;
                        }

                        if ((type == 2) && (target.gameObject.name == "Chain_equipment_b") &&
                            Math.Abs(target.transform.position.z - location.z) < 3f)
                        {
                            do_add = false;
                            ti -= 1;
                            retrys--;
                        }
                    }
                }

                if (do_add)
                {
                    GameObject appliance_to_place = null;
                    if (network_type == 1)
                    {
                        appliance_to_place = endpoint_equipment;
                    }

                    if (network_type == 2 && type == 1)
                    {
                        appliance_to_place = chain_equipment_a;
                    }

                    if (network_type == 2 && type == 2)
                    {
                        appliance_to_place = chain_equipment_b;
                    }

                    GameObject target_object = Instantiate(appliance_to_place,
                        new Vector3(input_x, 0, input_z), Quaternion.identity, container);

                    // The clone gets a fixed name because node_control and the duplicate check
                    // above match equipment by name.
                    if (network_type == 1)
                    {
                        target_object.name = "Endpoint_equipment";
                    }

                    if (network_type == 2 && type == 1)
                    {
                        target_object.name = "Chain_equipment_a";
                    }

                    if (network_type == 2 && type == 2)
                    {
                        target_object.name = "Chain_equipment_b";
                    }

                    targets.Add(target_object);

                }
            }
            else
            {
                // An occupied spot repeats this target index with a new random location.
                ti -= 1;
                retrys--;
            }

            if (retrys == 0)
            {
                Debug.Log(" impossible to place all equipment");
                break;
            }
        }

        // Evaluate starts propagation from this child of the source.
        source_spawn = source.transform.Find("node source").GetComponent<node_control>();

        // In closed networks the source's node feeds only one side.
        if (network_type == 2)
        {
            source_spawn.one_direction_propagation = true;
        }
        else
        {
            source_spawn.one_direction_propagation = false;
        }
    }

    /// <summary>
    /// True when no active child of the zone lies closer than radius; Distance includes y, so an object's
    /// height counts.
    /// </summary>
    public bool is_empty(Vector3 target_position, float radius)
    {
        for (int i = 0; i < container.childCount; i++)
        {
            var o = container.GetChild(i);
            if (o.gameObject.activeSelf && Vector3.Distance(target_position, o.position) < radius)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false and places nothing when an active object stands within 1 unit of the agent's
    /// ground position; the new node's own Update snaps it to the grid and links it.
    /// </summary>
    public bool Place_node()
    {
        being_built_index = -1;
        Vector3 position = transform.position;
        position.y = 0;
        if (!is_empty(position, 1)) return false;

        GameObject new_node = Instantiate(node_template, position, Quaternion.identity, container);
        new_node.name = "node new";


        // The new node takes the network's propagation mode; propagate_energy also copies a
        // sender's mode onto each neighbor it feeds.
        if (network_type == 2)
        {
            new_node.GetComponent<node_control>().one_direction_propagation = true;
        }
        else
        {
            new_node.GetComponent<node_control>().one_direction_propagation = false;
        }

        return true;


    }


    /// <summary>
    /// Scores the layout as the fraction of places powered, from 0 to 1. Propagating from the
    /// source sets appliance_check.power on every piece of equipment reached during the call. The
    /// count also includes pieces still marked from earlier frames until their nodes time out. A
    /// closed network adds the source's node child as one more place. Example: 2 of 3 targets
    /// powered in an open network gives 0.667.
    /// </summary>
    private float Evaluate()
    {
        Debug.Log("evaluating");
        source_spawn.propagate_energy(1001);
        float cumulative_reward = 0f;


        int total_powered_places = targets.Count;
        int powered_places = 0;
        foreach (var o in targets)
        {
            if (o.GetComponent<appliance_check>().power)
            {
                powered_places++;
            }
        }

        if (network_type == 2)
        {
            total_powered_places += 1;
            // That child counts as powered once propagation has reached it with positive energy.
            if (source.transform.Find("node").gameObject.GetComponent<node_control>().energy > 0)
            {
                powered_places++;
            }
        }

        // Guards the division; with no places to power the score stays 0.
        if (total_powered_places > 0)
        {
            cumulative_reward = (float)powered_places / total_powered_places;
        }

        Debug.Log("cumulative_reward: " + cumulative_reward + " for of " + total_powered_places + " devices");


        return cumulative_reward;
    }

    public override void OnActionReceived(ActionBuffers actions)
    {
        Vector3 controlSignal = Vector3.zero;
        int action = actions.DiscreteActions[0];
        // Scores on the first step of an episode and on the step after each placement attempt.
        if (steps_without_building == 0)
        {
            var evaluation = Evaluate();
            if (evaluation == 1f)
            {
                // Finishing early earns more. At step 200 of MaxStep 1000 the bonus is (1 - 0.2) *
                // 10 = 8, and SetReward replaces the running total with 1 + 8.
                float step_ratio = StepCount / (float)MaxStep;
                float bonus = (1 - step_ratio) * 10;
                Debug.Log("early finish! bonus: " + bonus);
                SetReward(evaluation + bonus);

                // Outside training the finished layout stays visible for a second; Thread.Sleep
                // blocks the main thread.
                if (training != true)
                {
                    Thread.Sleep(1000);
                }

                EndEpisode();
                // The count below is the new episode's; from -1 it comes to 0, so its first step evaluates.
                steps_without_building = -1;
            }
            else
            {
                // Rewards only a changed score and adds the new score whole, not the difference,
                // so a drop from 0.5 to 0.333 still adds 0.333.
                if (evaluation != previous_eval)
                {
                    AddReward(evaluation);
                    previous_eval = evaluation;
                }
            }
        }

        // Step penalty; after an EndEpisode above it is charged to the new episode.
        AddReward(-.01f);
        steps_without_building++;

        float movement_speed = 1f;
        switch (action)
        {
            // The bound is checked before the move, so from z = 4 the agent can still step to 5,
            // and only then is it stopped.
            case 1:
                if (transform.position.z <= border)
                {
                    controlSignal = transform.forward * (1f * movement_speed);
                }

                break;
            case 2:
                if (transform.position.z >= -border)
                {
                    controlSignal = transform.forward * (-1f * movement_speed);
                }

                break;
            case 3:
                if (transform.position.x <= border)
                {
                    controlSignal = transform.right * (1f * movement_speed);
                }

                break;
            case 4:
                if (transform.position.x >= -border)
                {
                    controlSignal = transform.right * (-1f * movement_speed);
                }

                break;
            // The counter resets even when Place_node refuses, so the next step re-scores either
            // way.
            case 5:
                Place_node();
                steps_without_building = 0;
                break;
            case 6:
                // Ending by choice is allowed only after 20 steps, and it sets the final reward to
                // the plain score, dropping the running total.
                if (StepCount > 20)
                {
                    SetReward(Evaluate());
                    EndEpisode();
                }

                break;
        }


        if (controlSignal != Vector3.zero)
        {
            controlSignal = transform.TransformDirection(controlSignal);
            // The capsule center is lifted 20 units for the move so it sweeps above the objects on
            // the grid without colliding, then it is restored.
            controller.center = new Vector3(0, 20, 0);
            controller.Move(controlSignal);
            controller.center = new Vector3(0, 0, 0);
        }

        string type_network;
        if (network_type == 1)
        {
            type_network = "open";
        }
        else
        {
            type_network = "closed";
        }

        type_network = type_network + " network";

        // Shows the cumulative reward rounded to 4 places, the step count and the network type.
        text_caption.text = "Sum Reward: " + Math.Round(GetCumulativeReward(), 4) + "\n"
                                           + "Step: " + StepCount + "/" + MaxStep + "\n"
                                           + "Type: " + type_network;

    }


    public override void Heuristic(in ActionBuffers actionsOut)
    {
        var discreteActionsOut = actionsOut.DiscreteActions;
        discreteActionsOut[0] = 0;
        // action_time runs 0, 1, 2, so keys are read on the third call and every second call after
        // it; other calls return action 0, which does nothing.
        if (action_time > 1)

        {
            // D gives 2, W gives 3, A gives 1 and S gives 4, which are the agent's axis moves;
            // Space places a node and F ends the episode.
            if (Input.GetKey(KeyCode.D))
            {
                discreteActionsOut[0] = 2;
            }
            else if (Input.GetKey(KeyCode.W))
            {
                discreteActionsOut[0] = 3;
            }
            else if (Input.GetKey(KeyCode.A))
            {
                discreteActionsOut[0] = 1;
            }
            else if (Input.GetKey(KeyCode.S))
            {
                discreteActionsOut[0] = 4;
            }
            else if (Input.GetKey(KeyCode.Space))
            {
                discreteActionsOut[0] = 5;
            }
            else if (Input.GetKey(KeyCode.F))
            {
                discreteActionsOut[0] = 6;
            }


            action_time = 0;
        }

        action_time++;
    }
}
