/*
 * Toggles a lock each time the E key is released: locking disables the assigned
 * FirstPersonController and unlocking enables it again.
 */
using UnityEngine;

namespace DorleRen.FileBrowser.Example
{
    public class LockOn : MonoBehaviour
    {
        /// <summary>
        /// Must be set before the first E release, because the toggle dereferences it.
        /// </summary>
        public FirstPersonController player;
        private bool locked;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyUp(KeyCode.E))
            {
                locked = !locked;
                if (locked)
                {
                    player.enabled = false;
                }
                else
                {
                    player.enabled = true;
                }
            }
        }

    }
}
