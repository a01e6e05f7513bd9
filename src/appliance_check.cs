using UnityEngine;

/// <summary>
/// Shows an equipment piece's power flag as yellow or gray.
/// </summary>
public class appliance_check : MonoBehaviour
{
    public bool power;
    public GameObject geometry;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (power)
        {
            geometry.GetComponent<Renderer>().material.SetColor("_Color", Color.yellow);
        }
        else
        {
            geometry.GetComponent<Renderer>().material.SetColor("_Color", Color.gray);
        }
        
    }
}
