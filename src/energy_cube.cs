using UnityEngine;

/// <summary>
/// Cube whose value of 100 marks a source; each frame it clears its siblings and spreads energy to
/// them, one less per hop.
/// </summary>
public class energy_cube : MonoBehaviour
{
    public float threshold = 10.0f;
    public int energy;
    private int cleared_frame;

    // Start is called before the first frame update
    void Start()
    {
    }

    void Clear_energy_states()
    {
        for (int i = 0; i < this.transform.parent.childCount; i++)
        {
            var o = this.transform.parent.GetChild(i).gameObject;
            // Cubes at 100 are sources and keep their value.
            // A cube is cleared once a frame, so what an earlier source spread this frame stays.
            if (o.GetComponent<energy_cube>().energy != 100 && o.GetComponent<energy_cube>().cleared_frame != Time.frameCount)
            {
                o.GetComponent<energy_cube>().energy = 0;
                o.GetComponent<energy_cube>().cleared_frame = Time.frameCount;
            }
        }
    }

    void Propagate_Energy(int t_energy)
    {
        this.energy = t_energy;

        for (int i = 0; i < this.transform.parent.childCount; i++)
        {
            var o = this.transform.parent.GetChild(i).gameObject;
            Vector3 t_position;
            Vector3 t_target_position;
            t_position = this.transform.position;
            t_target_position = o.transform.position;
            t_position.y = 0;
            t_target_position.y = 0;
            var dist = Vector3.Distance(t_position, t_target_position);
            // Going on only into lower-energy cubes within threshold ends the recursion, since
            // each hop lowers the value by one.
            if (dist < threshold && o.GetComponent<energy_cube>().energy < this.energy)
            {
                o.GetComponent<energy_cube>().Propagate_Energy(this.energy - 1);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (this.energy == 100)
        {
            this.Clear_energy_states();
            this.Propagate_Energy(this.energy);
        }


        if (this.energy > 0)
        {
            this.GetComponent<Renderer>().material.SetColor("_Color", Color.yellow);
        }
        else
        {
            this.GetComponent<Renderer>().material.SetColor("_Color", Color.gray);
        }
    }
}
