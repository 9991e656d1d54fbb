using UnityEngine;

public class hasieratuScrolla : MonoBehaviour
{
    private int gora=1;

    //scroll her aktibatrean gora jartzen du hasieran.
    private void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            // A vertical position of 1 is the top, so the list resets on every enable.
            gameObject.GetComponent<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition = gora;
        }
    }
}
