/*
 * Shows a help overlay over its parent menu; opening it in menu mode 1 hides the menu panel, and
 * Escape closes it and restores that panel.
 */
using UnityEngine;

public class HelpControl : MonoBehaviour 
{
	GameObject menuPanel;
	MenuControl menuControl;
	
	
	void Awake()
	{
		menuPanel = transform.parent.Find ("Panel").gameObject;
		menuControl = transform.parent.GetComponent<MenuControl>();
		gameObject.SetActive(false);
	}
	
	
	void Update()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) 
		{
			Close (true);
		}
	}
	
	
	public void Open()
	{
		gameObject.SetActive(true);
		if (menuControl.menuMode == 1)
		{
			menuPanel.SetActive(false);
		}
	}
	
	
	public void Close(bool affectMenuPanel)
	{
		gameObject.SetActive(false);
		if (affectMenuPanel)
		{
			menuPanel.SetActive(true);
		}
	}
}
