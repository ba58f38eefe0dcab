/*
 * Passes this swatch's Image colour to the galaxy map as sector note colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconColorSelect : MonoBehaviour 
{
	public GalaxyMap galaxyMap;
	
	
	public void Click()
	{
		Color col = GetComponent<Image>().color;
		galaxyMap.SetSectorNoteColor (col);
	}
}
