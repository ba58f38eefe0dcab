using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

//Contains instantiation and destruction rules for items floating in space, such as loot / crystals from asteroids.

public class Collectible : MonoBehaviour
{
	/// <summary>
	/// Set before Start runs; Start reads it to pick naming, waypoint type, icon and whether to
	/// build a ship model or container.
	/// </summary>
	[Tooltip("1 = weapons, 2 = equipment, 3 = item (goods), 4 == ship, 5 == crew member")]
	public int itemType = 3;
	public int itemID;
	public int rarity = 1;
	public int qnt = 1;
	public int shipLoadoutID = -1;

	/// <summary>
	/// Also turns on label visibility by scanner range and the scanner waypoint in Start; any other
	/// value schedules DestroyItemByTime.
	/// </summary>
	[Tooltip("-1 == don't destroy (loot/derelict).")]
	public float timeToDestroy = 120f;
	public float pricePaid = 0f;

	public int asteroidFieldIndex = -1;

	public bool collectEnabled = false;

	public int crystalID = 0;
	public bool beingTowed = false;

	public CI_Data extraData;

	public float spaceRequired = 1f;

	/// <summary>
	/// Delay before the collider and collectEnabled switch on, so a freshly spawned item is not
	/// picked up instantly.
	/// </summary>
	private float timeToEnable = .2f;

	public bool detected = false;

	public bool hidden = false;

	/// <summary>
	/// Countdown to the next distance check; Awake randomizes it so many collectibles do not all
	/// check on the same frame.
	/// </summary>
	private float count = 0.1f;
	private string itemName = string.Empty;

	private Transform Player;

	private GameObject minimapIcon;

	private GameObject labelBar;

	private bool stationCollectEnabled = false;

	public bool wasJattisoned = false;
	private Vector3 startingVector = new Vector3();
	/// <summary>
	/// Countdown to the next underground check; VerifyPosition sets it to zero once the item is
	/// clear, which stops further checks.
	/// </summary>
	private float countVerify = .5f;
	private WaypointMasterControl waypointMC;
	private WaypointArrowControl waypointAC;
	private DriftingObjectControl driftingObjectControl;

	private Collider col;
	private Rigidbody rb;

	public Item asItem
	{
		get
		{
			if (itemType != ItemEntry.ENTRY_ITEM)
			{
				return null;
			}
			else
			{
				return ItemDB.GetItem(itemID);
			}
		}
	}
	public bool isAmmo
	{
		get
		{
			if (itemType != ItemEntry.ENTRY_ITEM)
			{
				return false;
			}
			else
			{
				return asItem.type == ItemType.Ammunition;
			}
		}
	}
	public bool isContainer
	{
		get
		{
			return itemType == ItemEntry.ENTRY_ITEM && itemID == 58;
		}
	}

	public string ItemName
	{
		get
		{
			string name = "";
			if (qnt > 1)
				name = "(" + qnt + ") ";
			name += itemName;

			return name;
		}
	}

	private void Awake()
	{
		// The collider starts off and is switched on by Update once timeToEnable runs out.
		col = GetComponent<Collider>();
		col.enabled = false;

		rb = GetComponent<Rigidbody>();

		count = Random.Range(0.01f, 0.1f);

		minimapIcon = transform.Find("MinimapIcon").gameObject;
		HideMinimapIcon();
	}

	private void SetSpecialIcon()
	{
		bool haveSpecialSprite = false;

		if (itemType == ItemEntry.ENTRY_ITEM && itemID == 24) //Relic Item
		{
			minimapIcon.GetComponent<MeshRenderer>().material = ObjManager.GetMaterial("Materials/IconRelic");
			haveSpecialSprite = true;
		}
		if (itemType == ItemEntry.ENTRY_CREW) //crew member (escape pod icon)
		{
			minimapIcon.GetComponent<MeshRenderer>().material = ObjManager.GetMaterial("Materials/IconEscapePod");
			haveSpecialSprite = true;
		}

		if (haveSpecialSprite)
		{
			minimapIcon.transform.localScale = new Vector3(40f, 40f, 1f);
			LightBlink lightBlink = minimapIcon.GetComponent<LightBlink>();
			lightBlink.mode = 1;
			lightBlink.maxLightPower = 1f;
			lightBlink.lightChangeSpeed = 8f;
			lightBlink.lightColor = Color.white;
		}
	}

	private void Start()
	{
		int waypointType = -1;

		startingVector = rb.velocity;
		// Keeps a minimum push of 40 so VerifyPosition can move a near-still item out of terrain;
		// slower items get a fixed push along x.
		if (startingVector.magnitude < 40f)
		{
			startingVector = new Vector3(40f, 0f, 0f);
		}

		//Special rules for supply crate.
		if (itemType == ItemEntry.ENTRY_ITEM && itemID == 0 && GameObject.FindGameObjectWithTag("Player"))
		{
			// CollectItem is called with collectEnabled briefly true and it is cleared right
			// after.
			collectEnabled = true;
			GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>().CollectItem(gameObject);
			collectEnabled = false;
			return;
		}

		//Create Crew Member.
		if (itemType == ItemEntry.ENTRY_CREW && itemID == -1)
		{
			int level = 1;
			// Next(1, 11) gives 1 to 10, so 1 to 5 is half the rolls; the random level is from 1
			// to the sector level inclusive.
			if (CrewDB.Rand.Next(1, 11) <= 5)		//50% chance of being random level
			{
				level = CrewDB.Rand.Next(1, GameData.data.GetCurrentSector().level + 1);
			}
			itemID = CrewDB.CreateCrewMember(level, rarity, ItemEntry.ENTRY_CREW, -1, true).id;
		}

		//create name from item database
		waypointType = itemType;
		if (itemType == ItemEntry.ENTRY_CREW)
		{
			itemName = Lang.Get(23, 80);       //escape pod
			name = itemName;
			spaceRequired = 1f;

			transform.GetChild(0).rotation = Random.rotation;
		}
		else
		{
			GenericCargoItem tempGenCargoItem = new GenericCargoItem(itemType, itemID, rarity, null, null, null, extraData);
			itemName = tempGenCargoItem.name;
			name = tempGenCargoItem.rawName;
			spaceRequired = tempGenCargoItem.space;

			//if weapon, equipment or item
			if (itemType <= 3)
			{
				waypointType = 1;
			}

			//special waypoint rules
			if (itemType == ItemEntry.ENTRY_ITEM)
			{
				if (itemID >= 2 && itemID <= 4)
				{
					waypointType = 2;
				}

				//Relic Item
				if (itemID == 24)
				{
					waypointType = 3;
				}
			}
		}

		SetSpecialIcon();

		// Ships and containers get an HP bar through Entity instead of a name label.
		if (!isContainer && itemType != ItemEntry.ENTRY_SHIP)
		{
			labelBar = GameManager.instance.SpawnLabelBar();

			//Setup the HP Bar.
			if (labelBar != null)
			{
				HPBarControl barControl = labelBar.GetComponent<HPBarControl>();
				barControl.Setup(GameManager.instance.LabelObjPool, transform, 20f);
				barControl.PositionBar();

				AdjustName();
			}
		}

		//search for player on map
		if (GameObject.FindGameObjectWithTag("Player"))
		{
			Player = GameObject.FindGameObjectWithTag("Player").transform;
		}

		if (itemType == ItemEntry.ENTRY_SHIP)
		{
			AdjustSpaceshipType();
		}
		else if (isContainer)    //if a lootable item generate a contrainer box and put item loot inside
		{
			AdjustContainerType();
		}
		else if (GetComponent<MovingObject>() == null)
		{
			//Give the object a random rotation.
			rb.angularVelocity = Random.rotation.eulerAngles;
		}

		if (!hidden)
		{
			// Only items that never expire get a scanner waypoint.
			if (timeToDestroy == -1f && waypointType != -1)  //add waypoint to determine small objects on the map
			{
				AddScannerWaypointIcon(waypointType);
			}
		}

		if (timeToDestroy != -1f)        //prepare to destroy item
		{
			Invoke("DestroyItemByTime", timeToDestroy);
		}
	}

	public void SetDriftingObjectControl(DriftingObjectControl driftObjC)
	{
		driftingObjectControl = driftObjC;
		hidden = driftObjC.driftObj.hidden;
	}

	private void AddScannerWaypointIcon(int waypointType)
	{
		waypointMC = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("MinimapTemp").GetComponent<WaypointMasterControl>();
		waypointAC = waypointMC.AddCollectibleIcon(this.transform, waypointType);
	}

	public void CheckEnableStationCollect()
	{
		//If just jettisoned and the player is inside the station, wait about 20 seconds before enabling station collection.
		if (wasJattisoned && Inventory.instance.inStation)
		{
			stationCollectEnabled = false;
			Invoke("EnableStationCollect", 20f);
			return;
		}

		stationCollectEnabled = true;
	}

	private void EnableStationCollect()
	{
		stationCollectEnabled = true;

		// Turning the collider off also resets timeToEnable, so Update turns it back on shortly
		// and triggers fire again for anything already inside.
		DisableCollider();
	}

	//fill in item info inside the container box
	private void AdjustContainerType()
	{
		// Containers never expire.
		timeToDestroy = -1f;
		CheckEnableStationCollect();
		Invoke("CallCreateHPBar", 0.01f);
	}

	/// <summary>
	/// Adjusts the visual and mechanical look of a Collectible item.
	/// </summary>
	private void AdjustSpaceshipType()
	{
		ShipModelData shipData = ShipDB.GetModel(itemID);

		Transform tempModel = transform.GetChild(0);
	
		//Set starting rotation.
		if (shipData.shipClass >= ShipClass.Stellard)
		{
			rb.angularVelocity = Vector3.zero;
			tempModel.localEulerAngles = new Vector3(0, 0, 0);
		}
		else
		{
			rb.angularVelocity = Random.rotation.eulerAngles;
		}

		// Two-digit id picks the prefab, e.g. 7 becomes "ShipModel07".
		string modelString = itemID.ToString("D2");

		//Clear Model of any components.  Should only have a transform when finished.
		Destroy(tempModel.GetComponent<MeshRenderer>());
		Destroy(tempModel.GetComponent<MeshFilter>());

		//Delete old collider.
		Collider tempCollider = GetComponent<Collider>();
		if(tempCollider != null)
		{
			Destroy(tempCollider);
		}

		//replace with model
		GameObject tempObject = Instantiate(ObjManager.GetShip("Ship Models/ShipModel" + modelString), tempModel);
		Destroy(tempObject.transform.Find("Thrusters").gameObject);
		Destroy(tempObject.transform.Find("WeaponSlots").gameObject);


		//Apply collider to main object.
		object check = tempObject.GetComponent<Collider>();

		if (check.GetType() == typeof(MeshCollider))
		{
			MeshCollider newMeshCollider = gameObject.AddComponent<MeshCollider>();
			MeshCollider origMeshCollider = tempObject.GetComponent<MeshCollider>();

			newMeshCollider.convex = origMeshCollider.convex;
			newMeshCollider.sharedMesh = origMeshCollider.sharedMesh;
			Destroy(origMeshCollider);
		}

		if (check.GetType() == typeof(CapsuleCollider))
		{
			CapsuleCollider newCapsuleCollider = gameObject.AddComponent<CapsuleCollider>();
			CapsuleCollider origCapsuleCollider = tempObject.GetComponent<CapsuleCollider>();


			newCapsuleCollider.center = origCapsuleCollider.center;
			newCapsuleCollider.radius = origCapsuleCollider.radius;
			newCapsuleCollider.height = origCapsuleCollider.height;
			newCapsuleCollider.direction = origCapsuleCollider.direction;
			Destroy(origCapsuleCollider);
		}

		if (check.GetType() == typeof(BoxCollider))
		{
			BoxCollider newBoxCollider = gameObject.AddComponent<BoxCollider>();
			BoxCollider origBoxCollider = tempObject.GetComponent<BoxCollider>();

			newBoxCollider.center = origBoxCollider.center;
			newBoxCollider.size = origBoxCollider.size;
			Destroy(origBoxCollider);
		}

		//Adjust scale based on ship size.
		transform.localScale = new Vector3(shipData.sizeScale, shipData.sizeScale, shipData.sizeScale);
		// Scale is applied to the root once, so the model child is reset to 1.
		tempModel.localScale = new Vector3(1f, 1f, 1f);

		//Add entity for ship HP.
		gameObject.AddComponent<Entity>();
		Entity tempEntity = GetComponent<Entity>();
		tempEntity.currHP = shipData.hullPoints;
		tempEntity.baseHP = shipData.hullPoints;

		tempEntity.ffSys = new FriendlyFireSystem(null, null, null);

		// Tag and layer are set here so the ship wreck is handled as an object rather than as
		// loot.
		gameObject.tag = "Object";
		gameObject.layer = 9;

		//Adjust Mass based on model value.
		rb.mass = shipData.mass / 100f;

		//Adjust Drag
		rb.drag = 0.5f;
		rb.angularDrag = 2.0f;

		//Adjust minimap Icon
		minimapIcon.transform.localScale = new Vector3(15f, 15f, 1f);
		// The old collider was destroyed, so the cached reference must point at the new one.
		col = GetComponent<Collider>();

		//Check to enable station collect.
		CheckEnableStationCollect();

		//Setup HP Bar
		Invoke("CallCreateHPBar", 0.01f);
	}

	private void CallCreateHPBar()
	{
		GetComponent<Entity>().CallUpdateBar();
	}

	private void DestroyItemByTime()
	{
		if (timeToDestroy != -1f)
		{
			//Release the special crew member so it may appear again.
			if (itemType == ItemEntry.ENTRY_CREW && itemID < 1000 && GameData.data.specialCrewUsed.Contains(itemID))
			{
				GameData.data.specialCrewUsed.Remove(itemID);
			}

			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Adjust the name if needed.  Needed for quantity > 1
	/// </summary>
	public void AdjustName()
	{
		if(labelBar != null)
		{
			labelBar.transform.GetChild(0).Find("TextName").GetComponent<Text>().text = ItemName;
		}
	}

	private void Update()
	{
		//Manage distance checks independent of framerate.
		count -= Time.deltaTime;
		if (count <= 0)
		{
			// A towed item keeps its current icon and label state.
			if (Player != null && !beingTowed)
			{
				//Check distance.
				if (Vector3.Distance(Player.position, transform.position) > PChar.LootScannerRange(itemType == ItemEntry.ENTRY_SHIP))
				{
					HideMinimapIcon();
					// Labels are only toggled by range for items that never expire.
					if (timeToDestroy == -1f)
					{
						HideLabel();
					}
				}
				else
				{
					ShowMinimapIcon();
					if (timeToDestroy == -1f)
					{
						ShowLabel();
					}

				}
			}
			count = 0.1f;
		}

		//Used to have a delay before enabling the collider.
		if (timeToEnable > 0f)
		{
			timeToEnable -= Time.deltaTime;
			if (timeToEnable <= 0f)
			{
				collectEnabled = true;
				if (col == null)
				{
					col = GetComponent<Collider>();
				}
				col.enabled = true;

				// Ordinary loot gets its collider re-toggled 0.25 s after it first turns on; ships
				// and containers keep theirs on.
				if (itemType != ItemEntry.ENTRY_SHIP && !isContainer)
				{
					Invoke("DisableCollider", 0.25f);
				}
			}
		}

		//Verify position and push the item back out if underground (terrain)
		if (countVerify > 0f)
		{
			countVerify -= Time.deltaTime;
			if (countVerify <= 0f)
			{
				VerifyPosition();
			}
		}
	}


	/// <summary>
	/// Push the item back out if it is underground.
	/// </summary>
	private void VerifyPosition()
	{
		Vector3 vectorPosition = transform.position;
		int layer_mask = 8448;

		// Casts down from height 200 over 300 units; a hit means terrain is above the item, so it
		// is pushed back along its starting velocity and checked again in 0.5 s.
		vectorPosition.y = 200;
		RaycastHit hit;
		if (Physics.Raycast(vectorPosition, Vector3.down * 300, out hit, 300, layer_mask, QueryTriggerInteraction.Ignore))
		{
			rb.velocity = -startingVector;
			countVerify = .5f;
		}
		else
		{
			countVerify = 0;
		}
	}

	/// <summary>
	/// Used to disable collider when ship loot is created.
	/// </summary>
	private void DisableCollider()
	{
		col.enabled = false;
		timeToEnable = 0.05f;
	}

	/// <summary>
	/// collects crystals from the asteroids
	/// </summary>
	public void Collect()
	{
		if (asteroidFieldIndex >= 0)
		{
			GameManager.instance.CollectCrystal(asteroidFieldIndex, crystalID);
		}

		//Remove from memory.
		if (driftingObjectControl)
		{
			driftingObjectControl.RemoveFromMemory();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Both flags must be set before anything can be stored at a station.
		if (!stationCollectEnabled || !collectEnabled)
		{
			return;
		}

		if (other.tag == "Communication" && collectEnabled)
		{
			DockingControl tempDockingControl = other.GetComponent<DockingControl>();

			if (tempDockingControl != null)
			{
				//Check if the player is hostile with facility.
				if (PChar.GetRepRank(tempDockingControl.station.factionIndex) >= 0)
				{
					Player.GetComponent<CargoSystem>().StoreItem(itemType, itemID, rarity, qnt, 0, tempDockingControl.station.id, shipLoadoutID);

					SoundSys.PlaySound(SoundID.Loot, true);

					string itemName = this.itemName;

					if (itemType == ItemEntry.ENTRY_SHIP)
					{
						itemName = ShipDB.GetModel(itemID).GetModelNameModified();
					}
					if (itemType == ItemEntry.ENTRY_ITEM)
					{
						itemName = ItemDB.GetItemNameModified(itemID);
					}

					SideInfo.AddMsg(Lang.Get(6, 9, itemName));      //See the {0} has been moved into the cargo hold.

					//Remove from memory.
					if (driftingObjectControl)
					{
						driftingObjectControl.RemoveFromMemory();
					}

					Destroy(gameObject);
					// Guards against a second trigger during the same frame, since Destroy takes
					// effect at the end of it.
					collectEnabled = false;
				}
			}
		}
	}

	public void HideLabel()
	{
		if (labelBar != null && labelBar.activeSelf)
		{
			labelBar.SetActive(false);
		}
	}

	public void ShowLabel()
	{
		if (labelBar != null)
		{
			if (!labelBar.activeSelf)
			{
				labelBar.SetActive(true);
			}
		}

		//This is the closer we get to an item, so show the detection warning here.
		if (!detected)
		{
			ShowDetectionWarning();
		}
	}

	private void ShowDetectionWarning()
	{
		// Asteroid crystals never raise a detection warning.
		if (detected || asteroidFieldIndex >= 0)
		{
			return;
		}

		if (GameOptions.PlayLootWarningSound(itemType, itemID))
		{
			SoundSys.PlaySound(SoundID.Notification8, true);
		}
		SideInfo.AddMsg(Lang.Get(6, 102, itemName));  //{0} Detected

		detected = true;

		if (driftingObjectControl)
		{
			driftingObjectControl.SetAsDetected();
		}
	}

	private void HideMinimapIcon()
	{
		minimapIcon.SetActive(false);
	}

	private void ShowMinimapIcon()
	{
		minimapIcon.SetActive(true);
	}
}
