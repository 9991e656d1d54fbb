using UnityEngine;

public class StargazerBeta : MonoBehaviour
{
    // Rotational speed
    public float Speed = 100;
    public bool isActive = true;

    // Update is called once per frame
    void Update()
    {
        if (isActive == true)
        {
            // Sin(Time.time) runs from -1 to 1, so spin reverses every pi seconds.
            this.transform.Rotate(Vector3.forward * Speed * Time.deltaTime * Mathf.Sin(Time.time));
        }
    }
}
