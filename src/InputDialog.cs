using UnityEngine;
using UnityEngine.UI;

public class InputDialog : MonoBehaviour 
{
	public static InputDialog inst;
	private bool active;
	private int mode;			// 0 = market, 1 = inventory(sell), 2 = ship(load), 3 = ship(unload), 4 = inventory(drop), 10 = Rename Weapon, 12 = Rename Crew
	public int refIndex;		// Index of what the mode acts on: market offer, cargo entry, weapon or crew member
	
	private GameObject panel;
	private PlayerControl pc;
	private Market market;
	private Inventory inventory;
	private InputField numberInput;
	private InputField textInput;
	private Text btnExecuteText;
	private Text titleText;
	
	private Rewired.Player player;						// Reference to the Rewired Player.
	
	
	
	void Awake()
	{
		// The first instance wins; later ones still set themselves up but are not reachable
		// through inst.
		if (inst == null)
		{
			inst = this;
		}
		
		panel = transform.Find ("Panel").gameObject;
		
		numberInput = panel.transform.Find ("NumberInput").GetComponent<InputField>();
		textInput = panel.transform.Find ("TextInput").GetComponent<InputField>();
		btnExecuteText = panel.transform.Find ("BtnExecute").GetComponentInChildren<Text> ();
		titleText = panel.transform.Find ("Text").GetComponent<Text>();
		pc = GameObject.FindGameObjectWithTag ("Player").GetComponent<PlayerControl>();
		market = transform.parent.Find ("StationDocking").Find ("MarketPanel").GetComponent<Market>();
		inventory = transform.parent.Find ("Inventory").GetComponent<Inventory>();
		
		player = Rewired.ReInput.players.GetPlayer(0);
		
		// Default quantity shown in the number field.
		numberInput.text = "50";
		
		panel.SetActive(false);
	}
	
	
	
	void Update()
	{
		if (active)
		{
			if (player.GetButtonDown ("Cancel"))
			{
				Close ();
			}
			if (player.GetButtonDown ("UISubmit"))
			{
				Execute ();
			}
		}
	}
	
	
	/// <summary>
	/// In the quantity modes an empty field or a quantity below 1 leaves the dialog open and does
	/// nothing; the number field is an integer field (digits only). The rename modes (10 and above) skip the field.
	/// </summary>
	public void Execute()
	{
		if (mode < 10 && numberInput.text == "")
		{
			return;
		}
		int n = mode < 10 ? int.Parse (numberInput.text) : 1;
		if (n < 1)
		{
			return;
		}
		
		
		if (mode == 0)
		{
			market.BuyMarketItem(n);
		}
		if (mode == 1)
		{
			inventory.SellCargoItem(n);
		}
		// Loading and unloading share one call; the mode is not passed, so Inventory must tell the
		// two apart itself.
		if (mode == 2 || mode == 3)
		{
			inventory.LoadUnloadX (n);
		}
		if (mode == 4)
		{
			inventory.JettisonItem (n);
		}
		// Modes 10 and above read textInput instead of the quantity.
		if (mode == 10)
		{
			// Rename weapon
			GameData.data.weaponList[refIndex].name = textInput.text;
			inventory.RefreshIfOpen (null, true, true);
		}
		if (mode == 12)
		{
			// Rename crew
			CrewMember crew = CrewDB.GetCrewMember(refIndex);
			if (crew != null)
			{
				crew.aiChar.SetNickname(textInput.text);
			}
			
			inventory.RefreshIfOpen (null, true, true);
			// The fleet panel is refreshed only when a fleet exists, since the renamed crew may be
			// shown there.
			if (PChar.Char.GetFleetSize > 0)
			{
				FleetControl.instance.Refresh();
			}
		}
		
		Close ();
	}
	
	
	
	private void ShowData()
	{
		// Show button text
		if (mode == 0)
		{
			btnExecuteText.text = Lang.Get (0,45);
		}
		if (mode == 1)
		{
			btnExecuteText.text = Lang.Get (0,64);
		}
		if (mode == 2)
		{
			btnExecuteText.text = Lang.Get (0,172);
		}
		if (mode == 3)
		{
			btnExecuteText.text = Lang.Get (0,170);
		}
		if (mode == 4)
		{
			btnExecuteText.text = Lang.Get (0, 325);
		}
		
		// Quantity modes reuse the button label as the title.
		if (mode <= 4)
		{
			titleText.text = btnExecuteText.text;
		}
		
		
		if (mode == 10)
		{
			TWeapon w = GameData.data.weaponList[refIndex];
			textInput.text = w.name;
			titleText.text = Lang.Get(5,320, "<b>"+w.name+"</b>");		//found in the lang text file
		}
		
		if (mode == 12)
		{
			// Rename crew
			CrewMember crew = CrewDB.GetCrewMember(refIndex);
			textInput.text = crew.aiChar.nickname;
			titleText.text = Lang.Get(5,321, "<b>" + crew.aiChar.name + "</b>");
		}
		
		if (mode >= 10)
		{
			btnExecuteText.text = Lang.Get(0,216);		//found in the lang text file
		}
	}
	
	
	/// <summary>
	/// refIndex must be set before ShowData, which uses it as the weapon index or crew id.
	/// </summary>
	public void Open(int newMode, int newRefIndex)
	{
		active = true;
		mode = newMode;
		refIndex = newRefIndex;
		ShowData ();
		
		if (pc)
		{
			// Keyboard ship control is blocked while the dialog is open and released in Close.
			pc.blockKeyboard = true;
		}
		panel.SetActive(true);
		
		if (mode < 10)
		{
			numberInput.gameObject.SetActive (true);
			textInput.gameObject.SetActive (false);
			numberInput.Select();
			// Places the caret after the two-digit default.
			numberInput.selectionFocusPosition = 2;
		}
		if (mode >= 10)
		{
			numberInput.gameObject.SetActive (false);
			textInput.gameObject.SetActive (true);
			textInput.Select();
		}
	}
	
	
	public void Close()
	{
		active = false;
		if (pc)
		{
			pc.blockKeyboard = false;
		}
		panel.SetActive(false);
	}
}
