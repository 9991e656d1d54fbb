/*
 * Start sets hasieratuBehar to true. OnEnable checks it but does nothing with it.
 */
using UnityEngine;


public class hasieratuSnap : MonoBehaviour
{

    public bool hasieratuBehar;

   
   
    private void OnEnable()
    {

        if (hasieratuBehar && gameObject.activeSelf)
        {
        }
        
    }
    void Start()
    {
        hasieratuBehar = true;
    }
}
