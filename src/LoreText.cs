using UnityEngine;
using UnityEngine.UI;

public class LoreText : MonoBehaviour {
	
	public int textIndex;

	// Use this for initialization
	void Start () {
		// Set once at start; a language change does not update it.
		GetComponent<Text>().text = Lang.GetLore(textIndex);
	}
}
