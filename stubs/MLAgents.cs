// Stand-in for ML-Agents (Unity.MLAgents, .Actuators, .Sensors): no trainer and no model can be had,
// so the Agent steps itself once a FixedUpdate and decides by its Heuristic, as ML-Agents does then.
using System.Collections.Generic;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        public int MaxStep;

        bool m_Initialized;
        float m_Reward;
        float m_CumulativeReward;

        public int StepCount { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnEpisodeBegin()
        {
        }

        public virtual void OnActionReceived(ActionBuffers actions)
        {
        }

        public virtual void Heuristic(in ActionBuffers actionsOut)
        {
        }

        public void AddReward(float increment)
        {
            m_Reward += increment;
            m_CumulativeReward += increment;
        }

        public void SetReward(float reward)
        {
            m_CumulativeReward += reward - m_Reward;
            m_Reward = reward;
        }

        public float GetCumulativeReward()
        {
            return m_CumulativeReward;
        }

        public void EndEpisode()
        {
            StepCount = 0;
            m_Reward = 0f;
            m_CumulativeReward = 0f;
            OnEpisodeBegin();
        }

        void FixedUpdate()
        {
            // Initialize and the first OnEpisodeBegin wait for the first FixedUpdate here, while
            // ML-Agents calls Initialize when the Agent is enabled.
            if (!m_Initialized)
            {
                m_Initialized = true;
                Initialize();
                OnEpisodeBegin();
            }

            StepCount++;
            m_Reward = 0f;
            CollectObservations(new VectorSensor());
            var actions = new ActionBuffers(new int[1]);
            // A decision comes from Heuristic on every FixedUpdate, unlike ML-Agents, which
            // decides only when a decision is requested.
            Heuristic(in actions);
            OnActionReceived(actions);
            if (MaxStep > 0 && StepCount >= MaxStep)
            {
                EndEpisode();
            }
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    public readonly struct ActionSegment<T> where T : struct
    {
        readonly T[] m_Array;

        public ActionSegment(T[] array)
        {
            m_Array = array;
        }

        public T this[int index]
        {
            get => m_Array[index];
            set => m_Array[index] = value;
        }
    }

    public readonly struct ActionBuffers
    {
        public ActionBuffers(int[] discreteActions)
        {
            DiscreteActions = new ActionSegment<int>(discreteActions);
        }

        public ActionSegment<int> DiscreteActions { get; }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        readonly List<float> m_Observations = new List<float>();

        public void AddObservation(float observation)
        {
            m_Observations.Add(observation);
        }

        public IReadOnlyList<float> GetObservations()
        {
            return m_Observations;
        }
    }
}
