/*
 * Initialises the UTNotifications Manager singleton in Awake, before this object's Start runs.
 * Start and Update do nothing.
 */
using UnityEngine;

namespace UTNotifications
{
    public class SydarenNotifications : MonoBehaviour
    {

        Manager notificationControl;


        void Awake()
        {

            notificationControl = Manager.Instance;
            notificationControl.Initialize(true, 0, true);

        }


        void Start()
        {
        }


        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
