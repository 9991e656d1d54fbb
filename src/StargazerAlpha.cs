using UnityEngine;
public class StargazerAlpha : MonoBehaviour
{

    // Rotational speed
    public float Speed = 25;
    public bool isActive = true;
    // Use this for initialization
    void Start()
    {
        // Performed once on first frame render after entering scene
    }

    // Update is called once per frame
    void Update()
    {
        if (isActive == true)
        {
            // Scaling by deltaTime makes Speed degrees per second around z, whatever the frame
            // rate.
            this.transform.Rotate(Vector3.forward * Speed * Time.deltaTime);
        }
    }
}
