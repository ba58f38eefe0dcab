/*
 * Pins a UI label over its owner's screen position on the galaxy map camera and scales it by that
 * camera's zoom. Once the owner is gone, it schedules the label's destruction after 0.8 s.
 */
using UnityEngine;

public class GalaxyMapLabel : MonoBehaviour 
{
	public Transform owner;
	public float maxLabelDistance = 75f;
	
	private Camera mapCamera;
	
	
	
	void Awake()
	{
		mapCamera = GameObject.FindGameObjectWithTag("GalaxyMap").transform.Find ("Camera").GetComponent<Camera>();
	}
	
	
	void LateUpdate()
	{
		if (owner != null) 
		{
			SetPosition ();
		}
		else
		{
			Destroy(gameObject, 0.8f);
		}
	}
	
	
	public void SetPosition()
	{
		if (mapCamera != null)
		{
			float dynamicScale;
			
			Vector3 pos = mapCamera.WorldToScreenPoint(owner.position);
			transform.position = pos;
			
			// Lerp clamps t, so orthographic size 3 gives 1.2, size 30 or more gives 0.5, and 16.5
			// gives 0.85.
			dynamicScale = Mathf.Lerp(1.2f, 0.5f, (mapCamera.orthographicSize - 3) / (30 - 3));
			if (mapCamera.orthographicSize >= maxLabelDistance)
			{
				dynamicScale = 0f;
			}
			
			transform.localScale = new Vector3(1f, 1f, 1f) * dynamicScale;
		}
	}
}
