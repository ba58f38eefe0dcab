/*
 * Shows the starting-ship slot of the new-game menu as empty, a chosen ship or random mode, and
 * writes the choice into the NewGameSetupControl's setup as shipID, with 0 for none and -1 for
 * random. Validate finds the child objects once, so public methods can run before Start. AddShip
 * needs the setup control to accept the ship before it shows it. Locking hides the buttons and
 * blocks removal, random mode and opening the ships panel.
 */
using System;
using UnityEngine;

public class StartingShipControl : MonoBehaviour
{
	private void Validate()
	{
		if (this.validated)
		{
			return;
		}
		this.emptyPerkGO = transform.Find("EmptyPerk").gameObject;
		this.emptyPerkGO.SetActive(true);
		this.randomModeGO = transform.Find("RandomMode").gameObject;
		this.randomModeGO.SetActive(false);
		this.btnRemove = transform.Find("BtnRemove").gameObject;
		this.btnRandom = transform.Find("BtnRandom").gameObject;
		this.imgLock = transform.Find("ImgLock").gameObject;
		this.newGameSC = GameObject.Find("MainMenu").transform.Find("NewGameSetup").GetComponent<NewGameSetupControl>();
		this.btnRemove.SetActive(false);
		this.btnRandom.SetActive(true);
		if (!this.locked)
		{
			this.imgLock.SetActive(false);
		}
		this.validated = true;
	}

	private void Start()
	{
		this.Validate();
	}

	public bool AddShip(int shipID)
	{
		this.Validate();
		ShipModelData model = ShipDB.GetModel(shipID);
		// If the setup control rejects the ship, the slot is left unchanged and false is returned.
		if (!this.newGameSC.SetStartingShip(shipID))
		{
			return false;
		}
		if (this.perkGO == null)
		{
			// The ship display is built once and reused; moving Remove and the lock image last
			// keeps them drawn above it.
			this.perkGO = Instantiate(this.basePerkGO, transform);
			this.btnRemove.transform.SetAsLastSibling();
			this.imgLock.transform.SetAsLastSibling();
		}
		this.perkGO.GetComponent<PerkControl>().SetupShip(model, null);
		this.perkGO.SetActive(true);
		this.emptyPerkGO.SetActive(false);
		this.randomModeGO.SetActive(false);
		this.btnRemove.SetActive(true);
		this.btnRandom.SetActive(false);
		return true;
	}

	public void CallOpenShipsPanel()
	{
		this.Validate();
		if (!this.locked)
		{
			PerkDB.OpenShips(this);
		}
	}

	public void RemoveShip()
	{
		// Before validation the child references are still null, so this does nothing.
		if (!this.validated)
		{
			return;
		}
		if (this.locked)
		{
			return;
		}
		this.newGameSC.newGameSetup.shipID = 0;
		if (this.perkGO != null)
		{
			this.perkGO.SetActive(false);
		}
		this.emptyPerkGO.SetActive(true);
		this.randomModeGO.SetActive(false);
		this.newGameSC.ShowStartingPoints();
		this.btnRemove.SetActive(false);
		this.btnRandom.SetActive(true);
	}

	public void SetRandomShipMode()
	{
		if (this.locked)
		{
			return;
		}
		this.newGameSC.newGameSetup.shipID = -1;
		if (this.perkGO != null)
		{
			this.perkGO.SetActive(false);
		}
		this.emptyPerkGO.SetActive(false);
		this.randomModeGO.SetActive(true);
		this.newGameSC.ShowStartingPoints();
		this.btnRemove.SetActive(true);
		this.btnRandom.SetActive(false);
		this.newGameSC.DeactivateTooltip();
	}

	public void AddDefaultShip(bool mode)
	{
		this.Validate();
		// A defaultShip of 0 disables this; otherwise true shows that ship and false clears the
		// slot.
		if (this.defaultShip == 0)
		{
			return;
		}
		if (mode)
		{
			this.RemoveShip();
			this.AddShip(this.defaultShip);
			return;
		}
		this.RemoveShip();
	}

	public void SetLockMode(bool lockMode)
	{
		this.locked = lockMode;
		if (lockMode)
		{
			this.imgLock.SetActive(true);
			this.btnRemove.SetActive(false);
			this.btnRandom.SetActive(false);
			return;
		}
		this.imgLock.SetActive(false);
		this.btnRemove.SetActive(true);
		// Random reappears only for an empty slot (shipID 0), not when a ship or random mode is
		// set.
		this.btnRandom.SetActive(this.newGameSC.newGameSetup.shipID == 0);
	}

	public int defaultShip = 53;

	public bool locked;

	public GameObject basePerkGO;

	public NewGameSetupControl newGameSC;

	private GameObject emptyPerkGO;

	private GameObject randomModeGO;

	private GameObject perkGO;

	private GameObject btnRemove;

	private GameObject btnRandom;

	private GameObject imgLock;

	private bool validated;
}
