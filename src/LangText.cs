// Applies the function Lang() to have multilanguage
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class LangText : MonoBehaviour 
{
	public int textSection;
	public int textCode;
	
	public string complement = "";
	/// <summary>
	/// Static registry of every LangText that has awoken; destroyed ones compare equal to null
	/// until CleanTextBuffer removes them.
	/// </summary>
	public static List<LangText> objects;
	
	// Use this for initialization
	void Awake () 
	{
		// Refresh runs before registration, so the text is translated as soon as the object wakes.
		Refresh ();
		
		if (objects == null)
		{
			objects = new List<LangText>();
		}
		objects.Add (this);
	}
	
	
	public void Refresh()
	{
		Text outputText = transform.GetComponent<Text>();
		outputText.text = Lang.Get(textSection, textCode) + complement;
	}
	
	
	public static void CleanTextBuffer()
	{
		if (objects != null)
		{
			for (int i=0; i<objects.Count; i++)
			{
				if (objects[i] == null)
				{
					objects.RemoveAt (i);
					// Loop back
					i--;
				}
			}
		}
	}
	
}
