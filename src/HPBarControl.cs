/*
 * Drives a screen-space panel that follows an owner transform on the main camera, holding a name
 * label, HP and SP bars scaled by fractions, a rank star and two kinds of damage text. Validate
 * finds the child objects once, from Awake or Setup, and LateUpdate repositions the panel each
 * frame, hiding the bars beyond 300 units from the player. Floating texts stack under the previous
 * one, while persistent per-dealer texts live in a buffer that Update ages in 0.1 s ticks. When
 * the owner or player is gone, or the owner is inactive, the bar goes back to its pool or is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HPBarControl : MonoBehaviour 
{
	/// <summary>
	/// Screen pixels added to the owner's projected y, so the bar sits above it; Setup overwrites
	/// it.
	/// </summary>
	[HideInInspector]
	public float verticalSpace = 40f;
	
	public Transform owner;
	
	/// <summary>
	/// When set, DisableAndHide returns the object to this pool instead of destroying it.
	/// </summary>
	[NonSerialized]
	public ObjectPoolSystem objPoolSys;
	
	private GameObject HPBg;
	private GameObject HPBar;
	private GameObject SPBar;
	private Image imgRank;
	private GameObject panelGO;
	/// <summary>
	/// Horizontal slot for the next stacked floating text, cycling 1, -1, 0 and multiplied by 22 to
	/// give x offsets 22, -22 and 0.
	/// </summary>
	private int floatingTextXPos = 1;
	
	// Transactional buffer of texts
	private List<PersistFloatingTextBuffer> floatingTextBuffer = new List<PersistFloatingTextBuffer>();
	/// <summary>
	/// Countdown to the next 0.1 s tick of the persistent text buffer.
	/// </summary>
	private float timeCount = 0.1f;
	private Camera mainCamera;
	private Text textName;
	private Image SPBarImage;
	/// <summary>
	/// Starts false, so Show leaves the bars off until TurnOn(true) is called.
	/// </summary>
	private bool isOn;
	/// <summary>
	/// The last spawned floating text, which the next one is placed relative to.
	/// </summary>
	private GameObject prevFloatingText;
	
	
	
	
	
	/// <summary>
	/// HPBar doubles as the "already set up" flag, as Setup may have validated the bar already.
	/// </summary>
	void Awake()
	{
		if (HPBar == null)
		{
			Validate();
		}
		// Undone in OnDestroy, so the event stops calling this bar once it is destroyed.
		SetupControl.OnUpdateNameLabel += UpdateNameLabelScale;
	}
	
	
	/// <summary>
	/// Reference all necessary components
	/// </summary>
	void Validate()
	{
		// A set panelGO marks the lookup as done, so later calls from Setup, SetName or UpdateBar
		// do nothing.
		if (panelGO == null)
		{
			panelGO = transform.Find ("Panel").gameObject;
			// HPBg, HPBar, SPBar and ImageRank are optional and stay null when absent, which Hide,
			// Show and ShowRank check; the TextName lookup has no such check.
			if (panelGO.transform.Find ("HPBg"))
			{
				HPBg = panelGO.transform.Find ("HPBg").gameObject;
			}
			if (panelGO.transform.Find ("HPBar"))
			{
				HPBar = panelGO.transform.Find ("HPBar").gameObject;
			}
			if (panelGO.transform.Find ("SPBar"))
			{
				SPBar = panelGO.transform.Find ("SPBar").gameObject;
				SPBarImage = SPBar.GetComponent<Image>();
			}
			
			textName = panelGO.transform.Find ("TextName").GetComponent<Text>();
			textName.transform.localScale = Vector3.one * SetupControl.nameLabelScale;
			mainCamera = Camera.main;
			
			if (panelGO.transform.Find("ImageRank"))
			{
				imgRank = panelGO.transform.Find("ImageRank").GetComponent<Image>();
			}
			
		}
	}
	
	
	
	/// <summary>
	/// Prepares a pooled bar for a new owner, re-reading the name label scale in case it changed
	/// while the bar was pooled, then reactivates the object.
	/// </summary>
	public void Setup(ObjectPoolSystem newObjPoolSys, Transform newOwner, float newVerticalSpace)
	{
		Validate();
		
		objPoolSys = newObjPoolSys;
		owner = newOwner;
		if (owner == null)
		{
			Debug.Log("OWNER NULL!");
		}
		verticalSpace = newVerticalSpace;
		textName.transform.localScale = Vector3.one * SetupControl.nameLabelScale;
		
		gameObject.SetActive(true);
	}
	
	
	void Update()
	{
		// Manage Transactional Buffer
		timeCount -= Time.deltaTime;
		// Each tick takes 0.1 from every persistent text's count, so the 1.6 set by
		// ShowPersistFloatingText lasts 16 ticks, about 1.6 s after the last hit.
		if (timeCount <= 0f)
		{
			for (int i=0; i<floatingTextBuffer.Count; i++)
			{
				floatingTextBuffer[i].count -= 0.1f;
				if (floatingTextBuffer[i].count <= 0f)
				{
					floatingTextBuffer[i].dealer = null;
					Destroy(floatingTextBuffer[i].floatingText.gameObject);
					// i steps back so the next entry is not skipped.
					floatingTextBuffer.RemoveAt(i);
					i--;
				}
			}
			timeCount = 0.1f;
		}
	}
	
	
	void LateUpdate()
	{
		// All three must hold; otherwise the bar gives itself up through DisableAndHide.
		if (owner != null && PlayerControl.inst != null && owner.gameObject.activeSelf)
		{
			// Validate caches whatever Camera.main was at that moment, which can be null, so it is
			// fetched again here.
			if (mainCamera == null)
			{
				mainCamera = Camera.main;
			}
			
			// Position bar
			PositionBar ();
			
			// see if it can be shown due to distance
			if (Vector3.Distance (owner.position, PlayerControl.inst.transform.position) > 300f) 
			{
				// Hide turns off only the bars, so the name label and rank star stay visible at
				// range.
				Hide();
			}
			else
			{
				// Has no effect unless TurnOn(true) was called.
				Show();
			}
		}
		else
		{
			DisableAndHide();
		}
	}
	
	
	/// <summary>
	/// Runs through the SetupControl event and also rebuilds the name text and colour for a live
	/// owner.
	/// </summary>
	public void UpdateNameLabelScale()
	{
		textName.transform.localScale = Vector3.one * SetupControl.nameLabelScale;
		if (owner != null)
		{
			SetName ();
		}
	}
	
	
	/// <summary>
	/// NPC owners show name and level in their relation colour, shown or hidden by GameOptions for
	/// that relation type, and the whole panel hides for cloaked ships outside the player fleet.
	/// Object-tagged owners show the collectible's item name, and other tags leave the label empty.
	/// </summary>
	public void SetName()
	{
		if (textName == null)
		{
			Validate ();
		}
		// Neutral colour stays for every owner that is not an NPC.
		textName.color = GameOptions.neutralColor;
		if (owner == null)
		{
			Debug.Log ("ERROR: No owner on HPBarControl");
			textName.text = "ERROR: No owner.";
			return;
		}
		
		string name = "";
		if (owner.CompareTag ("NPC"))
		{
			// For NPC in general
			AIControl ai = owner.GetComponent<AIControl>();
			bool cloaked = ai.GetSS().IsCloaked;
			bool isPlayerFleet = ai.isPlayerFleet;
			
			// Name
			name = ai.Char.Name () + " [" + ai.Char.level + "]";
			// The owner's GameObject is renamed to match the label.
			owner.transform.name = name;
			int type;
			textName.color = ai.GetRelationColor(out type);
			textName.enabled = GameOptions.ShowShipName(type);
			
			if (cloaked && !isPlayerFleet)
			{
				// HideAll disables the whole panel, unlike Hide, which affects only the bars.
				HideAll();
			}
			else
			{
				ShowAll();
			}
		}
		else
		{
			name = "";
			if (owner.CompareTag("Object"))
			{
				name = owner.GetComponent<Collectible>().ItemName;
			}
		}
		textName.text = name;
	}
	
	
	public void PositionBar()
	{
		if (mainCamera != null)
		{
			// With verticalSpace 40, an owner projected at y 300 puts the bar at y 340.
			Vector3 pos = mainCamera.WorldToScreenPoint(owner.position);
			pos.y += verticalSpace;
			
			transform.position = pos;
		}
	}
	
	
	/// <summary>
	/// Rank 1 selects the silver star, 2 the gold one, and 0 or less hides the image; any other
	/// positive rank shows the image with its previous sprite.
	/// </summary>
	public void ShowRank(int rank)
	{
		if (imgRank == null)
		{
			return;
		}
		
		// Change image
		if (rank == 1)
		{
			// Silver
			imgRank.sprite = ObjManager.GetSprite("Sprites/star_silver");
		}
		if (rank == 2)
		{
			// Gold
			imgRank.sprite = ObjManager.GetSprite("Sprites/star_gold");
		}
		
		// Show or hide
		imgRank.gameObject.SetActive(rank > 0);
	}
	
	
	/// <summary>
	/// Both values are fractions of full applied as the x scale of the bar images, so 0.25 draws a
	/// quarter-length bar. Negative HP becomes 0, and SP of 0 or less hides the SP image, leaving
	/// its scale unchanged.
	/// </summary>
	public void UpdateBar (float hpValue, float spValue)
	{
		if (HPBar == null)
		{
			Validate();
		}
		// Values between 0 and 1
		if (hpValue < 0)
		{
			hpValue = 0;
		}
		HPBar.transform.localScale = new Vector3 (hpValue, 1, 1);
		if (spValue <= 0)
		{
			SPBarImage.enabled = false;
			return;
		}
		else
		{
			SPBarImage.enabled = true;
		}
		SPBar.transform.localScale = new Vector3 (spValue, 1, 1);
	}
	
	public void HideAll()
	{
		if (panelGO != null)
		{
			panelGO.SetActive(false);
		}
	}
	
	public void ShowAll()
	{
		if (panelGO != null)
		{
			panelGO.SetActive(true);
		}
	}
	
	public void Hide()
	{
		if (HPBg != null)
		{
			HPBg.SetActive(false);
		}
		if (HPBar != null)
		{
			HPBar.SetActive(false);
		}
		if (SPBar != null)
		{
			SPBar.SetActive(false);
		}
	}
	
	public void Show()
	{
		if (isOn)
		{
			if (HPBg != null)
			{
				HPBg.SetActive(true);
			}
			if (HPBar != null)
			{
				HPBar.SetActive(true);
			}
			if (SPBar != null)
			{
				SPBar.SetActive(true);
			}
		}
	}
	
	
	/// <summary>
	/// LateUpdate calls Show every frame within range, so this flag decides whether the bars
	/// actually appear.
	/// </summary>
	public void TurnOn(bool condition)
	{
		isOn = condition;
		if (!condition)
		{
			Hide ();
		}
		else
		{
			Show ();
		}
	}
	
	
	
	/// <summary>
	/// One persistent text per damage dealer; a new entry takes the lowest height, in steps of 20,
	/// that no other text holds.
	/// </summary>
	private PersistFloatingTextBuffer GetPersistTextBuffer(Transform dealer)
	{
		for (int i=0; i<floatingTextBuffer.Count; i++)
		{
			if (floatingTextBuffer[i].dealer == dealer)
			{
				return floatingTextBuffer[i];
			}
		}
		
		PersistFloatingTextBuffer newPFTB = new PersistFloatingTextBuffer ();
		newPFTB.dealer = dealer;
		
		// Parented to this bar so it moves with the panel; Update destroys it when its count runs
		// out.
		GameObject newPFT = Instantiate(ObjManager.GetObj("UI/PersistFloatingText"), transform);
		
		newPFTB.floatingText = newPFT.GetComponent<PersistFloatingText>();
		// Add height to the text, based on the heights the concurrent pers. texts hold
		int row = 0;
		while (floatingTextBuffer.Exists(b => b.floatingText.transform.localPosition.y == row * 20)) row++;
		// If texts sit at y 0 and 40, the search stops at row 1 and the new text gets y 20.
		floatingTextBuffer.Add(newPFTB);
		newPFTB.floatingText.SetY(row * 20);
		return newPFTB;
	}
	
	
	/// <summary>
	/// Adds the dealer's damage to one persistent text and resets its lifetime to 1.6, so the 1.5
	/// field default is replaced before Update reads it.
	/// </summary>
	public void ShowPersistFloatingText (float value, int colorType, SpaceShip ssDmgDealer, int textSize)
	{
		// If this option is off, this varies from player to player
		if (!GameOptions.GetFloatingNumbers() || ssDmgDealer == null)
		{
			return;
		}
		
		PersistFloatingTextBuffer buffer = GetPersistTextBuffer(ssDmgDealer.transform);
		
		buffer.floatingText.AddValor(value, GetTextColor(colorType), textSize);
		buffer.count = 1.6f;
	}
	
	
	
	/// <summary>
	/// The four-argument overload below lets callers pass forceShow to skip the floating numbers
	/// option checked here.
	/// </summary>
	public void ShowFloatingText (int dmg, int colorType)
	{
		if (!GameOptions.GetFloatingNumbers())
		{
			return;
		}
		
		ShowFloatingText(dmg.ToString (), colorType, 0f);
	}
	
	
	public void ShowFloatingText (string info, int colorType, float displayTime = 0f)
	{
		ShowFloatingText(info, colorType, displayTime, false);
	}
	
	
	public void ShowFloatingText (string info, int colorType, float displayTime, bool forceShow)
	{
		if (!forceShow && !GameOptions.GetFloatingNumbers())
		{
			return;
		}
		
		GameObject newFloatingText = GameManager.instance.SpawnFloatingText (transform);
		
		if (newFloatingText == null)
		{
			return;
		}
		
		newFloatingText.GetComponent<FloatingText>().Setup(info, GetTextColor (colorType), displayTime);
		
		if (prevFloatingText != null)
		{
			// Vertical position
			Vector3 pos = prevFloatingText.transform.localPosition;
			// Stacking happens only while the previous text is below y 15; otherwise the new text
			// keeps its spawned position. Types 3, 5 and 6 drop 14 without moving sideways, while
			// others drop 7, stop at -100 and take the next x slot. For example, a default type
			// after a text at (22, 0) lands at (-22, -7).
			if (pos.y < 15f)
			{
				// Horizontal position
				if (pos.x == floatingTextXPos)
				{
					// Restarts the cycle at 1 when the previous x equals the current slot number,
					// as when both are 0.
					floatingTextXPos = 1;
				}
				
				switch (colorType)
				{
				case 3:
				case 5:
				case 6:
					pos.y -= 14f;
					break;
					
				default:
					pos.y -= 7f;
					
					if (pos.y < -100f)
					{
						pos.y = -100f;
					}
					pos.x = 22 * this.floatingTextXPos;
					this.floatingTextXPos++;
					
					if (this.floatingTextXPos >= 2)
					{
						this.floatingTextXPos = -1;
					}
					break;
				}
				
				newFloatingText.transform.localPosition = pos;
			}
		}
		// Kept even when the new text was not moved, so the next text stacks on this one.
		prevFloatingText = newFloatingText;
	}
	
	
	/// <summary>
	/// Types 0, 3 and any type not listed give white.
	/// </summary>
	private Color GetTextColor (int colorType)
	{
		Color col = Color.white;
		
		switch (colorType)
		{
		case 1:
			col = Color.red;
			break;
			
		case 2:
			col = new Color (0, 0.7f, 0.85f);
			break;
			
		case 3:
			col = Color.white;
			break;
			
		case 4:
			col = Color.green;
			break;
			
		case 5:
			col = Color.yellow;
			break;
			
		case 6:
			col = new Color (0.9f, 0.35f, 0.95f);
			break;
			
		case 7:
			col = new Color(0.15f, 0.15f, 0.15f);
			break;
			
		case 8:
			col = new Color(0f, 0.4f, 1f);
			break;
			
		case 9:
			col = new Color(1f, 0.7f, 0.15f);
			break;
		}
		return col;
	}
	
	
	void OnDestroy()
	{
		SetupControl.OnUpdateNameLabel -= UpdateNameLabelScale;
	}
	
	
	/// <summary>
	/// Clearing owner first stops a reused bar from following its old target; a pooled bar is
	/// deactivated, and any other bar is destroyed after 0.5 s.
	/// </summary>
	public void DisableAndHide()
	{
		owner = null;
		
		if (objPoolSys != null)
		{
			objPoolSys.AddPooledObject(gameObject);
			gameObject.SetActive(false);
		}
		else
		{
			Destroy(gameObject, 0.5f);
		}
	}
}


/// <summary>
/// One entry per damage dealer, where count is the remaining lifetime in seconds that Update lowers
/// in 0.1 steps.
/// </summary>
public class PersistFloatingTextBuffer
{
	public Transform dealer;
	public PersistFloatingText floatingText;
	public float count = 1.5f;
}
