using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flies the player's SpaceShip (object tagged "Player") from the keyboard and mouse: thrust,
/// brake, strafe, boost, roll, turning toward the mouse (steer mode 0) or with the strafe keys
/// (steer mode 1), weapons on their keys, active equipment on its keys, targeting, docking,
/// launch and the galaxy map. It also installs the player's weapons, checks warps and handles the
/// player's death.
/// </summary>
public class PlayerControl : MonoBehaviour
{
    public static PlayerControl inst;

    /// <summary>
    /// No flight or weapons (tutorial pause, death, cut-scenes).
    /// </summary>
    public bool blockControls;
    /// <summary>
    /// Keys are being typed into a text field; no key commands.
    /// </summary>
    public bool blockKeyboard;
    public Transform target;
    /// <summary>
    /// Escort ships in the scene (AIMercenary objects).
    /// </summary>
    public List<GameObject> mercenaries = new List<GameObject>();
    public bool calculateShipASAP;
    /// <summary>
    /// 0 aim with the mouse, 1 controller.
    /// </summary>
    public int aimMode;
    /// <summary>
    /// 0 the ship turns toward the mouse, 1 the strafe keys turn it.
    /// </summary>
    public int steerMode;
    [SerializeField]
    DockingUI dockingUIRef;
    /// <summary>
    /// The station docking screen (MainCanvas/StationDocking), found on first use: the ship asks
    /// for it while it is still being built.
    /// </summary>
    public DockingUI dockingUI
    {
        get
        {
            if (dockingUIRef == null)
            {
                GameObject canvas = GameObject.FindGameObjectWithTag("MainCanvas");
                if (canvas != null && canvas.transform.Find("StationDocking") != null)
                {
                    dockingUIRef = canvas.transform.Find("StationDocking").GetComponent<DockingUI>();
                }
            }
            return dockingUIRef;
        }
        set { dockingUIRef = value; }
    }
    public float lastSensorPower = -1f;
    public float lockCursorTime;
    public int cursorMode;
    public float mainWeaponSpeed;
    public float turnSpeedKeyboard = 120f;
    public float targetingRange = 400f;
    public Transform scannerRadius;
    [System.NonSerialized]
    public bool isDead;

    SpaceShip ss;
    CameraControl cameraControl;

    public SpaceShip GetSpaceShip
    {
        get
        {
            if (ss == null) ss = GetComponent<SpaceShip>();
            return ss;
        }
    }

    void Awake()
    {
        inst = this;
        ss = GetComponent<SpaceShip>();
        aimMode = PlayerPrefs.GetInt("AimMode", 0);
        steerMode = PlayerPrefs.GetInt("SteerMode", 0);

        if (scannerRadius == null) scannerRadius = transform.Find("ScannerRadius");
    }

    void OnDestroy()
    {
        if (inst == this) inst = null;
    }

    CameraControl Cam
    {
        get
        {
            if (cameraControl == null)
            {
                GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
                if (cam != null) cameraControl = cam.GetComponent<CameraControl>();
            }
            return cameraControl;
        }
    }

    // ===================== Input =====================

    bool Docked { get { return dockingUI != null && dockingUI.playerDocked; } }

    KeyCode Key(int index)
    {
        return GameManager.instance != null ? GameManager.instance.GetControlKey(index) : KeyCode.None;
    }

    void Update()
    {
        if (isDead || ss == null || ss.stats == null) return;

        if (lockCursorTime > 0)
        {
            lockCursorTime -= Time.deltaTime;
        }

        if (calculateShipASAP)
        {
            calculateShipASAP = false;
            CalculateShip(false);
        }

        if (blockKeyboard) return;

        GameOptions.GetFloatingNumbers(); // options and key map loaded

        // Docking and launching
        if (Input.GetKeyDown(GameOptions.defaultKeys.dockShip) && dockingUI != null && !Docked)
        {
            dockingUI.Dock();
        }
        else if (Input.GetKeyDown(GameOptions.defaultKeys.launchShip) && Docked)
        {
            dockingUI.Undock();
        }

        if (Input.GetKeyDown(Key(GameManager.KEY_GALAXY_MAP)) && GalaxyMap.instance != null)
        {
            if (GalaxyMap.instance.IsOpen) GalaxyMap.instance.Close();
            else GalaxyMap.instance.Open();
        }

        if (blockControls || Docked || Time.timeScale == 0)
        {
            HoldAllWeapons();
            return;
        }

        if (Input.GetKeyDown(Key(GameManager.KEY_TARGET)))
        {
            SetTarget(FindNearestEnemy());
        }
        if (target != null && !target.gameObject.activeInHierarchy)
        {
            target = null;
        }

        ss.speedBoosting = Input.GetKey(Key(GameManager.KEY_BOOST)) && ss.stats.speedBoost > 0 && ss.stats.currEnergy > 0;

        if (Input.GetKeyDown(Key(GameManager.KEY_ROLL_LEFT)))
        {
            ss.Roll(1);
        }
        else if (Input.GetKeyDown(Key(GameManager.KEY_ROLL_RIGHT)))
        {
            ss.Roll(-1);
        }

        Steer();
        UseWeapons();
        UseActiveEquipment();
    }

    void FixedUpdate()
    {
        if (isDead || ss == null || ss.stats == null || blockControls || blockKeyboard || Docked) return;

        float throttle = 0;
        if (Input.GetKey(Key(GameManager.KEY_ACCELERATE))) throttle += 1;
        if (Input.GetKey(Key(GameManager.KEY_BRAKE))) throttle -= 1;

        if (throttle != 0)
        {
            ss.Accelerate(throttle);
            ss.SetThrusters(ss.speedBoosting ? 2 : 1);
        }
        else
        {
            ss.Break(0);
            ss.SetThrusters(0);
        }

        if (steerMode == 0)
        {
            float strafe = 0;
            if (Input.GetKey(Key(GameManager.KEY_STRAFE_LEFT))) strafe -= 1;
            if (Input.GetKey(Key(GameManager.KEY_STRAFE_RIGHT))) strafe += 1;
            if (strafe != 0) ss.Strafe(strafe);
        }
    }

    void Steer()
    {
        if (steerMode == 1)
        {
            float turn = 0;
            if (Input.GetKey(Key(GameManager.KEY_STRAFE_LEFT))) turn -= 1;
            if (Input.GetKey(Key(GameManager.KEY_STRAFE_RIGHT))) turn += 1;
            if (turn != 0)
            {
                Quaternion wanted = Quaternion.Euler(0, transform.eulerAngles.y + turn * turnSpeedKeyboard, 0);
                ss.Turn(wanted);
            }
            return;
        }

        Vector3 aim = AimPoint();
        Vector3 dir = aim - transform.position;
        dir.y = 0;
        if (dir.sqrMagnitude > 1f)
        {
            ss.Turn(Quaternion.LookRotation(dir));
        }
    }

    /// <summary>
    /// The point on the ship's plane under the mouse.
    /// </summary>
    public Vector3 AimPoint()
    {
        Camera cam = Camera.main;
        if (cam == null) return transform.position + transform.forward * 10f;
        Vector3 mouse = Input.mousePosition;
        mouse.z = Mathf.Abs(cam.transform.position.y - transform.position.y);
        Vector3 p = cam.ScreenToWorldPoint(mouse);
        p.y = transform.position.y;
        return p;
    }

    void UseWeapons()
    {
        if (ss.weapons == null) return;
        for (int i = 0; i < ss.weapons.Count; i++)
        {
            Weapon w = ss.weapons[i];
            if (w == null) continue;
            if (w.key != KeyCode.None && Input.GetKey(w.key))
            {
                w.Fire(target, false);
            }
            else
            {
                w.HoldFire();
            }
        }
    }

    void UseActiveEquipment()
    {
        if (ss.activeEquips == null) return;
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        for (int i = 0; i < ss.activeEquips.Count; i++)
        {
            ActiveEquipment ae = ss.activeEquips[i];
            if (ae != null && ae.key != KeyCode.None && Input.GetKeyDown(ae.key))
            {
                ae.ActivateDeactivate(shift, target);
            }
        }
    }

    // ===================== Targeting =====================

    public void SetTarget(Transform newTarget)
    {
        if (newTarget == transform) return;
        target = newTarget;
    }

    Transform FindNearestEnemy()
    {
        Transform best = null;
        float bestDist = targetingRange;
        AIControl[] ais = FindObjectsOfType<AIControl>();
        for (int i = 0; i < ais.Length; i++)
        {
            SpaceShip other = ais[i].GetSS();
            if (other == null || other.ffSys == null || ss.ffSys == null || !ss.ffSys.TargetIsEnemy(other.ffSys)) continue;
            float d = Vector3.Distance(transform.position, ais[i].transform.position);
            if (d < bestDist)
            {
                bestDist = d;
                best = ais[i].transform;
            }
        }
        return best;
    }

    // ===================== Ship set-up =====================

    /// <summary>
    /// Builds the weapon objects from the player's ship data, then refreshes the ship's caches.
    /// </summary>
    public void InstallWeapons()
    {
        SpaceShip s = GetSpaceShip;
        Transform weaponTrans = transform.Find("Weapons");
        // Unparented first: Destroy only takes effect at the end of the frame.
        while (weaponTrans.childCount > 0)
        {
            Transform old = weaponTrans.GetChild(0);
            old.SetParent(null);
            Destroy(old.gameObject);
        }
        if (s.shipData != null && s.shipData.weapons != null && s.weaponSlots.childCount > 0)
        {
            for (int i = 0; i < s.shipData.weapons.Count; i++)
            {
                EquipedWeapon ew = s.shipData.weapons[i];
                if (ew.weaponIndex < 0 || ew.weaponIndex >= GameData.data.weaponList.Count) continue;
                sbyte slot = (sbyte)Mathf.Clamp(ew.slotIndex, 0, s.weaponSlots.childCount - 1);
                WeaponCrafting.AddWeaponToShip(GameData.data.weaponList[ew.weaponIndex], slot, ew.rarity, ew.key, transform, i, true, 0f, s);
            }
        }
        s.CacheWeaponObjects();
        GetMainWeaponSpeed();
    }

    /// <summary>
    /// Recalculates the ship from its data (stats, model, gear); full also rebuilds the weapons.
    /// </summary>
    public void CalculateShip(bool full)
    {
        SpaceShip s = GetSpaceShip;
        if (s == null || s.shipData == null) return;

        s.GetShipModel();
        if (full)
        {
            InstallWeapons();
            s.UpdateWeaponTurretStats();
        }
        s.CallUpdateBar();
    }

    /// <summary>
    /// Projectile speed of the first weapon on the primary fire key (for aiming ahead).
    /// </summary>
    public float GetMainWeaponSpeed()
    {
        mainWeaponSpeed = 0;
        SpaceShip s = GetSpaceShip;
        if (s == null || s.weapons == null) return 0;
        for (int i = 0; i < s.weapons.Count; i++)
        {
            if (s.weapons[i] != null && s.weapons[i].wRef != null)
            {
                mainWeaponSpeed = s.weapons[i].wRef.speed;
                if (s.weapons[i].key == KeyCode.Mouse0) break;
            }
        }
        return mainWeaponSpeed;
    }

    public void AdjustScannerRadius(float scannerPower)
    {
        if (scannerRadius != null)
        {
            scannerRadius.localScale = new Vector3(scannerPower * 2f, scannerPower * 2f, 1f) / Mathf.Max(0.0001f, transform.localScale.x);
        }
    }

    /// <summary>
    /// Cursor look: 0 normal, others for states such as 5 (weapons overheated). Locked while
    /// lockCursorTime runs.
    /// </summary>
    public void SetCursor(int mode)
    {
        if (lockCursorTime > 0) return;
        cursorMode = mode;
    }

    public void ScreenShake(float dmg)
    {
        SpaceShip s = GetSpaceShip;
        if (Cam == null || s == null || s.baseHP <= 0) return;
        float amount = Mathf.Clamp(dmg / s.baseHP * 10f, 0.1f, 2f);
        Cam.Shake(amount, 0.25f);
    }

    // ===================== Controls blocking =====================

    /// <summary>
    /// Stops the ship's weapons and the flight controls; with hideUI the player's HUD hides too.
    /// </summary>
    public void BlockControls(bool hideUI)
    {
        blockControls = true;
        HoldAllWeapons();
        SetHUD(!hideUI);
    }

    void HoldAllWeapons()
    {
        SpaceShip s = GetSpaceShip;
        if (s == null) return;
        s.speedBoosting = false;
        if (s.weapons == null) return;
        for (int i = 0; i < s.weapons.Count; i++)
        {
            if (s.weapons[i] != null) s.weapons[i].HoldFire();
        }
    }

    public void ReleaseControls(bool showUI)
    {
        if (isDead) return;
        blockControls = false;
        if (showUI) SetHUD(true);
    }

    void SetHUD(bool visible)
    {
        GameObject ui = GameObject.FindGameObjectWithTag("PlayerUI");
        if (ui != null && ui.GetComponent<CanvasGroup>() != null)
        {
            ui.GetComponent<CanvasGroup>().alpha = visible ? 1f - SetupControl.uiTransparency : 0f;
        }
    }

    // ===================== Warp =====================

    /// <summary>
    /// Sectors the warp drive can reach from here to the galaxy point (x, y), at least 1; 0 when
    /// the drive is cooling down, missing, out of range or without the energy for the jump (a
    /// warning says why).
    /// </summary>
    public int CheckWarpTo(float x, float y)
    {
        SpaceShip s = GetSpaceShip;
        TSector current = GameData.data.GetCurrentSector();
        if (s == null || current == null || isDead) return 0;

        if (Docked)
        {
            return 0;
        }
        if (s.stats.warpDistance <= 0)
        {
            InfoPanelControl.inst.ShowWarning(Lang.Get(0, 121), 1);
            return 0;
        }
        if (s.warpCooldown > 0 || s.towWarpCooldown > 0)
        {
            InfoPanelControl.inst.ShowWarning(Lang.Get(0, 139) + ": " + Mathf.Max(s.warpCooldown, s.towWarpCooldown).ToString("0") + " s", 1);
            return 0;
        }

        float distance = Vector2.Distance(current.realPosV2, new Vector2(x, y));
        if (distance > s.stats.warpDistance)
        {
            InfoPanelControl.inst.ShowWarning(Lang.Get(0, 121), 1);
            return 0;
        }
        if (s.stats.currEnergy < WarpCost(distance))
        {
            InfoPanelControl.inst.ShowWarning("<b>" + Lang.Get(5, 145) + "</b>: " + WarpCost(distance).ToString("0.#"), 1);
            return 0;
        }
        return Mathf.Max(1, Mathf.CeilToInt(distance));
    }

    float WarpCost(float distance)
    {
        return GetSpaceShip.stats.warpCostPerSector * distance;
    }

    /// <summary>
    /// Warps to the sector when CheckWarpTo allows it: energy is spent, the cooldown starts and the
    /// sector loads, the ship arriving on the side it came from.
    /// </summary>
    public bool WarpTo(TSector sector)
    {
        if (sector == null || CheckWarpTo(sector.realX, sector.realY) <= 0) return false;

        SpaceShip s = GetSpaceShip;
        TSector current = GameData.data.GetCurrentSector();
        float distance = Vector2.Distance(current.realPosV2, sector.realPosV2);
        s.stats.currEnergy -= WarpCost(distance);
        s.warpCooldown = s.stats.warpCooldownTime;

        Vector2 from = current.realPosV2 - sector.realPosV2;
        if (from.sqrMagnitude < 0.0001f) from = Vector2.up;
        from = from.normalized * 300f;

        SoundSys.PlaySound(SoundID.LaunchShip, true);
        GameManager.instance.gameData.GoToSector(sector.x, sector.y, from.x, from.y);
        return true;
    }

    // ===================== Death =====================

    public void Die()
    {
        if (isDead) return;
        isDead = true;
        blockControls = true;
        target = null;

        SpaceShip s = GetSpaceShip;
        if (s != null)
        {
            s.speedBoosting = false;
            s.ForceRecallDrones();
        }
        SoundSys.PlaySound(SoundID.ShipExplosion, true);
        GameManager.instance.PlayerDied();
    }
}
