/*
 * Rotates the object about its local z axis each frame while active, adding two oscillating turns
 * scaled by Speed.
 */
using UnityEngine;

public class StargazerGamma : MonoBehaviour
{
	public float Speed = 100;
	public bool isActive = true;
	/// <summary>
	/// Sets how strongly each turn's phase is shifted by the other oscillation.
	/// </summary>
	public float Speed2 = 5;
	
	// Update is called once per frame
	void Update()
	{
		if (isActive == true)
		{
			this.transform.Rotate(Vector3.forward * Speed * Time.deltaTime * Mathf.Sin(Time.time + Speed2 * Mathf.Cos(Time.time)));
			this.transform.Rotate(Vector3.forward * Speed * Time.deltaTime * Mathf.Cos(Time.time + Speed2 * Mathf.Sin(Time.time)));
		}
	}
}
