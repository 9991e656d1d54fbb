using UnityEngine;
using UnityEngine.UI;
public class StargazerDelta : MonoBehaviour
{
    private Vector2 InitScale;
    private Vector2 EndScale;
    private RectTransform RT;
    private Vector2 Path;
    public float Scale = 1.25f;
    public float TimePeriod = 2f;
    private float PathLength;
    private float CurrentScale;
    private Vector2 EndScaleNormal;
    private float Speed;
    private float Param1;
    public bool isActive = true;
    public bool Cosine = true;
    private float Param2;

    // Use this for initialization
    void Start()
    {
        RT = this.GetComponent<RectTransform>();
        InitScale = RT.sizeDelta;
        EndScale = InitScale * Scale;
        Path = EndScale - InitScale;
        PathLength = Path.magnitude;
        EndScaleNormal = EndScale.normalized;
        // Step per second, so the path takes TimePeriod seconds whatever the frame rate. For example,
        // sizeDelta (100,0) with Scale 1.25 gives PathLength 25, and TimePeriod 2 gives 12.5.
        Speed = PathLength / TimePeriod;
        // Chosen so the squared cosine falls from 1 to 0.5 across the path.
        Param1 = Mathf.PI/ (4 * PathLength);
    }

    // Update is called once per frame
    void Update()

    {
        if (isActive == true)
        {

            // Do the scale operation to and from from end-scale
            if (Mathf.Abs(CurrentScale) < PathLength)
            {
                CurrentScale += Speed * Time.deltaTime;

            }
            else
            {
                // Restart the count and reverse the step. Abs lets the count run negative after
                // reversing.
                CurrentScale = 0;
                Speed = -1 * Speed;
            }
            if (Cosine == true)
            {
                Param2 = Mathf.Pow(Mathf.Cos(Param1 * CurrentScale), 2f);
            }
            else
            {
                Param2 = 1;
            }
            RT.sizeDelta += Speed * Time.deltaTime * EndScaleNormal * Param2;
        }
    }
}
