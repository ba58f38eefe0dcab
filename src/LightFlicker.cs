/*
 * Every rate seconds, sets the attached Light to a random intensity between minIntensity and
 * mmaxIntensity, which makes it flicker.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour 
{
	public float minIntensity = 1f;
	public float mmaxIntensity = 3f;
	public float rate = 0.1f;
	
	private float count = 0.1f;
	private Light lightGO;
	
	
	void Start () 
	{
		this.lightGO = this.transform.GetComponent<Light>();
	}
	
	
	void Update () 
	{
		this.count -= Time.deltaTime;
		if (this.count <= 0) 
		{
			this.lightGO.intensity = Random.Range(this.minIntensity, this.mmaxIntensity);
			this.count = this.rate;
		}
	}
}
