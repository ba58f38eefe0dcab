/*
 * Runs a docked weapon-crafting screen in which the player combines core components, boosters and
 * modifiers into a new weapon. Every edit changes the `currComponents` and `currModifiers` lists.
 * The edit then runs `SortComponents`, `FindPresetWithCurrentParameters` and `CalculateAll`.
 * `CalculateAll` rebuilds `currWeapon` from scratch, repopulates the four list panels and writes
 * the stats, costs and name. Presets kept in `GameData` can be loaded from a dropdown, deleted, or
 * copied and pasted as text. `BuildWeapon` checks tech level, credits and station materials,
 * consumes them, registers weapon data and a preset when needed, and stores the item in cargo. The
 * static `AddWeaponToShip` turns a `TWeapon` into an instantiated weapon object under a ship
 * transform.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;


/// <summary>
/// Needs `Start` to have run before any other instance method, because `Start` resolves every panel
/// by fixed child names and creates the two selection lists.
/// </summary>
public class WeaponCrafting : MonoBehaviour {

    /// <summary>
    /// Row prefabs cloned whenever a list panel has fewer child rows than entries to show. Rows are
    /// reused and hidden, never destroyed.
    /// </summary>
    public GameObject componentSlot;
    public GameObject modifierSlot;

    // prefabs
    public static GameObject weaponObj;
    public static GameObject beamWeaponObj;
    public static GameObject missleObj;

    // Objects
    private Transform componentsPanel;
    private Transform selComponentsPanel;
    private Transform modifiersPanel;
    private Transform selModifiersPanel;
    /// <summary>
    /// A new `TWeapon` object is assigned on each `CalculateWeaponStats` call, so this always
    /// reflects the lists as of the last `CalculateAll`.
    /// </summary>
    [HideInInspector] public TWeapon currWeapon;  // At any time the currWeapon will be set accordingly the chosen parameters;

    /// <summary>
    /// Reports the inner "Weapons" panel's own active flag, not whether this component's GameObject
    /// is active.
    /// </summary>
    public bool isActive {
        get {
            return MainPanel.activeSelf;
        }
    }

    private GameObject MainPanel;
    private GameObject btnDeletePreset, confirmDeletePanel, menuPanel;
    private BlueprintCrafting blueprintCrafting;
    private ShipEnhancement shipEnhancement;
    private Tooltip tooltip;

    /// <summary>
    /// Id chosen in the left component list. -1 means none; `DeselectItems` modes 0 and 1 reset it.
    /// </summary>
    private int selectedCompID = -1;
    /// <summary>
    /// Ids chosen in the right-hand "selected" lists (`selectedComp2`, `selectedMod2`) and in the
    /// left modifier list (`selectedMod`). -1 means nothing is chosen and makes the Remove methods
    /// fall back to a row of their own.
    /// </summary>
    private int selectedComp2 = -1;
    private int selectedMod = -1;
    private int selectedMod2 = -1;

    // For Rules:
    private int baseCompSelected = -1;
    /// <summary>
    /// One entry per id with its quantity. `AddComponent`, `AddModifier` and
    /// `VerifyDefaultModifier` merge by id instead of adding a second entry. Entries are read,
    /// changed and written back by index.
    /// </summary>
    private List<SelectedItems> currComponents;
    private List<SelectedItems> currModifiers;
    private Text resultText1, resultText2, compareText;
    private InputField resultWeaponName;
    /// <summary>
    /// Eleven slots indexed by a modifier's `exclusiveGroup`, each holding the id of the modifier
    /// using that group, or -1 when free. `CalculateWeaponStats` refills it and `LoadItems` reads
    /// it, so `exclusiveGroup` must stay within 0..10.
    /// </summary>
    private int[] modGroupSelected;
    private CargoSystem cargoSystem;
    private InfoPanelControl ipc;
    private PlayerControl pc;
    private SpaceShip ss;

    /// <summary>
    /// Index into `GameData.data.weaponList` and rarity of the weapon shown for comparison. -1
    /// means none. `Open` and the raw toggle re-render it from these two fields.
    /// </summary>
    private int itemCompareID = -1;
    private int itemCompareRarity = -1;

    private static bool loadedStaticObjects = false;
    /// <summary>
    /// Sum of the modifiers' `valueCost` times quantity. `GetCraftingCost` multiplies the weapon
    /// price by it, so a design without modifiers costs only the flat base.
    /// </summary>
    private float costMod = 0;

    private int itemCompareType = 0;
    private bool compareItemRaw = false;
    private Toggle showRawToggle;

    private Dropdown presetsDropdown;
    private Text freeBoosterText;
    /// <summary>
    /// Product of each modifier's `freeBoosterMod` raised to its quantity. It scales how many
    /// booster units get the space refund in `CalculateWeaponStats` and in the counter shown by
    /// `ShowWeaponStats`.
    /// </summary>
    private float freeBoosterMod = 1;

    /// <summary>
    /// Holds a zero-based preset index. The dropdown is offset by one because its entry 0 is the
    /// header option built in `ShowWeaponPresets`.
    /// </summary>
    [Tooltip("Weapon preset index, if using it. -1 == not a preset.")]
    private int usingPresetIndex = -1;

    /// <summary>
    /// Every lookup uses a hard-coded hierarchy path, so a renamed child fails here. The player is
    /// found by the "Player" tag, with cargo, control and ship components taken from that same
    /// object. The last steps hide this GameObject, so the screen stays hidden until something
    /// activates it and calls `Open`.
    /// </summary>
    void Start() {
        MainPanel = transform.Find("Weapons").gameObject;
        presetsDropdown = MainPanel.transform.Find("PresetsDropdown").GetComponent<Dropdown>();
        btnDeletePreset = MainPanel.transform.Find("BtnDelete").gameObject;
        confirmDeletePanel = MainPanel.transform.Find("ConfirmDeletePanel").gameObject;
        menuPanel = MainPanel.transform.Find("MenuPanel").gameObject;
        blueprintCrafting = transform.GetComponent<BlueprintCrafting>();
        shipEnhancement = transform.GetComponent<ShipEnhancement>();

        var componentsGroup = MainPanel.transform.Find("Panels").Find("Components");
        componentsPanel = componentsGroup.Find("ScrollView").Find("Panel");
        freeBoosterText = componentsGroup.Find("FreeBoosterText").GetComponent<Text>();
        modifiersPanel = MainPanel.transform.Find("Panels").Find("Modifiers").Find("ScrollView").Find("Panel");

        selComponentsPanel = MainPanel.transform.Find("MixPanels").Find("Components").Find("ScrollView").Find("Panel");
        selModifiersPanel = MainPanel.transform.Find("MixPanels").Find("Modifiers").Find("ScrollView").Find("Panel");

        resultText1 = MainPanel.transform.Find("Result").Find("Text1").GetComponent<Text>();
        resultText2 = MainPanel.transform.Find("Result").Find("Text2").GetComponent<Text>();
        compareText = MainPanel.transform.Find("Result").Find("CompareText").GetComponent<Text>();
        showRawToggle = MainPanel.transform.Find("Result").Find("ShowRawToggle").GetComponent<Toggle>();
        resultWeaponName = MainPanel.transform.Find("Result").Find("EdtWeaponName").GetComponent<InputField>();

        // The tooltip and info panel are siblings two levels above this object, not children of
        // it.
        tooltip = transform.parent.parent.Find("Tooltip").GetComponent<Tooltip>();
        cargoSystem = GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>();
        pc = cargoSystem.GetComponent<PlayerControl>();
        ss = pc.GetComponent<SpaceShip>();
        ipc = transform.parent.parent.Find("InfoPanel").GetComponent<InfoPanelControl>();

        currComponents = new List<SelectedItems>();
        currModifiers = new List<SelectedItems>();
        modGroupSelected = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        usingPresetIndex = -1;

        gameObject.SetActive(false);
        btnDeletePreset.SetActive(false);
    }

    /// <summary>
    /// Shows the panel and rebuilds the left lists first. It then closes the sub-panels and the
    /// sibling crafting screens, and clears both left selections (`DeselectItems` mode 1). Stats
    /// are recomputed only when a design already exists, so an empty design keeps its cleared
    /// texts.
    /// </summary>
    public void Open() {
        MainPanel.SetActive(true);
        LoadItems();
        confirmDeletePanel.SetActive(false);
        menuPanel.SetActive(false);
        blueprintCrafting.Close();
        shipEnhancement.Close();

        DeselectItems(1);
        if (currComponents.Count > 0) CalculateAll(false);

        showRawToggle.isOn = compareItemRaw;
        // Re-renders the comparison text with the current raw setting, since the toggle may have
        // changed while the screen was closed.
        if (itemCompareID >= 0) SetWeaponCompareText(itemCompareID, itemCompareRarity);

        // Puts the dropdown back on its header entry even when a preset design is still loaded;
        // only the shown choice changes.
        ShowWeaponPresets(0);
    }

    #region WEAPON PRESETS

    /// <summary>
    /// Rebuilds the dropdown. Entry 0 is a header, grey when no presets exist and cyan otherwise.
    /// Preset i sits at entry i + 1. Example: with three presets, entries 1 to 3 map to preset
    /// indices 0 to 2, which is why `LoadWeaponPreset` subtracts one and `BuildWeapon` passes
    /// `newPresetIndex + 1`.
    /// </summary>
    private void ShowWeaponPresets(int setIndex) {
        // Load Weapon Presets List:
        presetsDropdown.options.Clear();
        Dropdown.OptionData option;
        TWeapon weap;

        // Add global option:
        int count = GameData.data.GetWeaponPresetsCount();
        option = new Dropdown.OptionData((count == 0 ? ColorSys.mediumGray : ColorSys.cyan) + Lang.Get(0, 442) + "</color>", null);
        presetsDropdown.options.Add(option);

        // Add each one:
        for(int i = 0; i < count; i++) {
            weap = GameData.data.GetWeaponPreset(i).Weapon;
            // Each option shows the preset weapon's name at rarity 1, together with its sprite.
            option = new Dropdown.OptionData(weap.GetNameModified(1, 0), weap.GetSprite);
            presetsDropdown.options.Add(option);
        }
        presetsDropdown.value = setIndex;
        presetsDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Replaces the current design with the preset's id/quantity pairs. `ResetWeapon` runs first,
    /// so it also clears `usingPresetIndex` and resets the dropdown. A null list in the preset adds
    /// nothing. No recalculation happens here, so callers must follow with `CalculateAll`.
    /// </summary>
    private void ShowPresetWeaponData(WeaponPreset preset) {
        // Set Weapon data:
        ResetWeapon();
        SelectedItems si;

        // Add the components:
        if(preset.components != null) {
            for(int i = 0; i < preset.components.Count; i++) {
                si = new SelectedItems() { id = preset.components[i].id, qnt = preset.components[i].qnt };
                currComponents.Add(si);
            }
        }

        // Add the modifiers:
        if(preset.modifiers != null) {
            for(int i = 0; i < preset.modifiers.Count; i++) {
                si = new SelectedItems() { id = preset.modifiers[i].id, qnt = preset.modifiers[i].qnt };
                currModifiers.Add(si);
            }
        }

        // Show the weapon data:
        SortComponents();
    }

    /// <summary>
    /// Dropdown handler whose argument is the dropdown position. 0 is the header and is ignored.
    /// Example: position 3 loads preset index 2.
    /// </summary>
    public void LoadWeaponPreset(int presetIndex) {
        if(presetIndex <= 0) return;
        presetIndex--;

        WeaponPreset preset = GameData.data.GetWeaponPreset(presetIndex);
        if(preset == null) {
            Debug.Log("ERROR: No Weapon preset found.");
            return;
        }

        ShowPresetWeaponData(preset);

        // Toggle preset usage:
        usingPresetIndex = presetIndex;

        // Refresh display:
        CalculateAll(true);
    }

    /// <summary>
    /// Acts only while a preset is loaded. Only after a successful removal does it rebuild the
    /// dropdown on its header and clear the design; `ResetWeapon` also drops the preset index.
    /// </summary>
    public void DeleteWeaponPreset() {
        if(usingPresetIndex == -1) return;
        if(GameData.data.RemoveWeaponPreset(usingPresetIndex)) {
            // Remove this preset from presets list:
            ShowWeaponPresets(0);
            ResetWeapon();
        }
    }

    /// <summary>
    /// Does nothing for an empty design. A loaded preset is exported as stored; otherwise a
    /// temporary preset with weapon index -1 is built from the current lists. The text goes to the
    /// system clipboard and a confirmation is shown.
    /// </summary>
    public void CopyWeaponPresetToClipboard() {
        if(currComponents.Count == 0) return;
        WeaponPreset copy;
        if(usingPresetIndex >= 0) {
            copy = GameData.data.GetWeaponPreset(usingPresetIndex);
        } else {
            copy = new WeaponPreset(-1, currComponents, currModifiers);
        }

        // Prefers the name of the weapon behind the preset. Without one, it falls back to whatever
        // is typed in the name field.
        string name = copy.Weapon != null ? copy.Weapon.name : resultWeaponName.text;
        GUIUtility.systemCopyBuffer = copy.ExportToText(name);
        InfoPanelControl.inst.ShowWarning(Lang.Get(0, 446), 2, false);
    }

    /// <summary>
    /// Parses the clipboard text into a preset and replaces the design with it. It then looks for a
    /// stored preset with the same lists.
    /// </summary>
    public void PasteWeaponPresetFromClipboard() {
        string txt = GUIUtility.systemCopyBuffer;
        WeaponPreset preset = new WeaponPreset(txt);

        // Apply preset data:
        if(preset == null) {
            InfoPanelControl.inst.ShowWarning(Lang.Get(0, 447), 1, false);
            return;
        }

        ShowPresetWeaponData(preset);
        // With no match, the pasted text's name part goes into the field and `CalculateAll(false)`
        // leaves it there. With a match, a notice is shown and `CalculateAll(true)` shows the
        // stored preset's name instead.
        FindPresetWithCurrentParameters();
        bool keepName = false;
        if(usingPresetIndex == -1) {
            resultWeaponName.text = WeaponPreset.GetStringPart(txt, 1);
        } else {
            keepName = true;
            InfoPanelControl.inst.ShowWarning(Lang.Get(0, 448), 2, false);
        }

        // Refresh display:
        CalculateAll(keepName);
    }

    public void OpenCloseMenuPanel() {
        menuPanel.SetActive(!menuPanel.activeSelf);
    }

    #endregion WEAPON PRESETS

    /// <summary>
    /// The order matters. `CalculateWeaponStats` must run first: it may prune modifiers and it sets
    /// `baseCompSelected`, `modGroupSelected` and `currWeapon.type`, which `LoadItems` reads.
    /// `UpdateRightPanels` then draws the pruned lists, and `ShowWeaponStats` renders the result.
    /// </summary>
    private void CalculateAll(bool updateWeaponName) {
        CalculateWeaponStats();
        LoadItems();
        UpdateRightPanels();

        // Show weapon stats:
        ShowWeaponStats(1, updateWeaponName);

        btnDeletePreset.SetActive(usingPresetIndex != -1);
        // The name can be edited only for a new design; a preset keeps its stored name.
        resultWeaponName.interactable = usingPresetIndex == -1;
        btnDeletePreset.SetActive(usingPresetIndex != -1);
        confirmDeletePanel.SetActive(false);
        menuPanel.SetActive(false);
    }

    /// <summary>
    /// Clears the design and redraws. With no components, `ShowWeaponStats` returns early and
    /// leaves the component counter and free-booster text untouched, so they are reset here. The
    /// counter then reads 0.
    /// </summary>
    public void ResetWeapon() {
        // Clear lists:
        currComponents.Clear();
        currModifiers.Clear();

        usingPresetIndex = -1;

        UpdateRightPanels();
        CalculateAll(true);

        // Reset texts:
        resultText2.text = Lang.Get(5, 136) + ": " + TotalComponents();
        freeBoosterText.text = Lang.Get(5, 363) + ":\n<b>" + ColorSys.mediumGray + "0</color></b>";
        resultWeaponName.text = string.Empty;
        presetsDropdown.value = 0;
        presetsDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Counts every unit, modifiers included. Example: a core ×2, one booster and one modifier give
    /// 4. `AddComponent` and `AddModifier` refuse when this already equals or exceeds the tech
    /// level, and `CalculateWeaponStats` raises the weapon's tech level to at least this count.
    /// </summary>
    private int TotalComponents() {
        int total = 0;
        for(int i = 0; i < currComponents.Count; i++) total += currComponents[i].qnt;
        for(int i = 0; i < currModifiers.Count; i++) total += currModifiers[i].qnt;
        return total;
    }

    /// <summary>
    /// Filtered total, mode == 0 just components, mode == 1 only boosters.
    /// </summary>
    /// <param name="mode"></param>
    /// <returns></returns>
    private int TotalComponents(int mode) {
        int total = 0;
        for(int i = 0; i < currComponents.Count; i++) {
            WeaponComponent wcomp = Crafting.GetWeaponComponent(currComponents[i].id);
            // `&&` binds tighter than `||`, so this reads as (mode 0 and core) or (mode 1 and
            // booster).
            if(mode == 0 && wcomp.isBooster == 0 || mode == 1 && wcomp.isBooster > 0) total += currComponents[i].qnt;
        }
        return total;
    }

    /// <summary>
    /// Remembers the compared weapon so `Open` and `SetShowRawWeapon` can redraw it. The text is
    /// built with the player's ship and the current raw flag, followed by the weapon's space.
    /// </summary>
    public void SetWeaponCompareText(int index, int rarity) {
        itemCompareType = 1;
        itemCompareID = index;
        itemCompareRarity = rarity;
        TWeapon item = GameData.data.weaponList[index];
        string compString = TWeapon.GetWeaponString(item, rarity, true, false, ss, null, compareItemRaw);

        compString += "\n\n" + ColorSys.gray + Lang.Get(5, 151) + ": </color><b>" + item.space + "</b>"; // weapon space
        compareText.text = ColorSys.infoText2 + "<size=13>(" + Lang.Get(5, 283) + ")</size></color>\n" + compString; // "Weapon being used"
    }

    /// <summary>
    /// Raw-toggle handler. It redraws the comparison, if one exists, and the design stats with the
    /// new flag. It passes true, so the name field is rewritten from the generated or preset name.
    /// </summary>
    public void SetShowRawWeapon(bool mode) {
        compareItemRaw = mode;
        if(itemCompareID >= 0) {
            SetWeaponCompareText(itemCompareID, itemCompareRarity);
        }
        ShowWeaponStats(1, true);
    }

    /// <summary>
    /// Adds one unit of the component chosen in the left list. Example: at tech level 5 with 5
    /// units already used, a warning is shown and nothing is added.
    /// </summary>
    public void AddComponent() {
        if(selectedCompID < 0) return;

        if(TotalComponents() >= PChar.TechLevel()) {
            ipc.ShowWarning(Lang.Get(6, 2), 1, true); // :6:2:Tech level required.
            return;
        }

        WeaponComponent comp = Crafting.GetWeaponComponent(selectedCompID);

        SelectedItems nItem = new SelectedItems();
        nItem.id = comp.id;
        nItem.qnt = 1;

        int i = 0;
        int index = -1;
        // Linear search for an existing entry with the same id, so that quantities merge.
        while(i < currComponents.Count && index < 0) {
            if(currComponents[i].id == comp.id) index = i;
            i++;
        }

        if(index >= 0) {
            nItem = currComponents[index];
            // For boosters, `isBooster` doubles as the unit cap; with a value of 2, a third add is
            // silently ignored. Cores have `isBooster` 0 and a quantity of at least 1, so they
            // have no cap here.
            if(comp.isBooster > 0 && nItem.qnt == comp.isBooster) return;
            nItem.qnt++;
            currComponents[index] = nItem;
        } else {
            currComponents.Add(nItem);
        }

        // Any edit drops the preset link. The lookup right after it restores the link when the new
        // lists equal a stored preset.
        usingPresetIndex = -1;
        SortComponents();
        FindPresetWithCurrentParameters();
        CalculateAll(true);
    }

    /// <summary>
    /// Right-list click handler. `index` is the row position in the selected-components panel. It
    /// clears only the right-side component highlights (`DeselectItems2` mode 0), then lights this
    /// row.
    /// </summary>
    public void SelectComponent2(int id, int index) {
        if(id == -1) {
            return;
        }

        var tempComp = Crafting.GetWeaponComponent(id);
        if(tempComp != null) {
            DeselectItems2(0);
            selComponentsPanel.GetChild(index).Find("Button").Find("SelectImage").gameObject.SetActive(true);
            selectedComp2 = id;
        }
    }

    /// <summary>
    /// Removes one unit of the chosen right-side component. When none is chosen, it scans the
    /// active rows: it takes the last one whose highlight child is lit, otherwise the last active
    /// row. `isTemporary` clears such a fallback choice afterwards so it does not stick.
    /// </summary>
    public void RemoveComponent() {
        bool isTemporary = false;
        int lastSelected = -1;

        if(selectedComp2 < 0) {
            // Try to get first selected on selComponentsPanel
            for(int i = 0; i < selComponentsPanel.childCount; i++) {
                Transform child = selComponentsPanel.GetChild(i);
                if(child.gameObject.activeSelf) {
                    lastSelected = i;
                    // Tests the same first grandchild that `DeselectItems2` hides as the row
                    // highlight.
                    if(child.GetChild(0).GetChild(0).gameObject.activeSelf) {
                        selectedComp2 = selComponentsPanel.GetChild(i).GetComponent<WeaponComponentSlot>().id;
                        isTemporary = true;
                    }
                }
            }
        }

        if(selectedComp2 < 0) {
            if(lastSelected >= 0 && lastSelected < selComponentsPanel.childCount) {
                selectedComp2 = selComponentsPanel.GetChild(lastSelected).GetComponent<WeaponComponentSlot>().id;
                isTemporary = true;
            } else return;
        }

        WeaponComponent comp = Crafting.GetWeaponComponent(selectedComp2);
        // A quantity of 1 removes the entry and clears the selection; otherwise it decrements.
        // Example: "(2) X" becomes "X", and the next removal deletes it.
        for(int i = 0; i < currComponents.Count; i++) {
            if(currComponents[i].id == comp.id) {
                if(currComponents[i].qnt == 1) {
                    currComponents.RemoveAt(i);
                    selectedComp2 = -1;
                } else {
                    SelectedItems cItem = currComponents[i];
                    cItem.qnt--;
                    currComponents[i] = cItem;
                }
            }
        }

        if(isTemporary) {
            selectedComp2 = -1;
        }

        usingPresetIndex = -1;
        SortComponents();
        FindPresetWithCurrentParameters();
        CalculateAll(true);
    }

    /// <summary>
    /// `index` serves both as the modifier lookup key and as the child position in the left
    /// modifier panel. Only modifier highlights are cleared (`DeselectItems` mode 2).
    /// </summary>
    public void SelectModifier(int index) {
        if(index == -1) {
            return;
        }

        var tempMod = Crafting.GetWeaponModifier(index);
        if(tempMod != null) {
            DeselectItems(2);
            modifiersPanel.GetChild(index).Find("Button").Find("SelectImage").gameObject.SetActive(true);
            selectedMod = index;
        }
    }

    /// <summary>
    /// Adds one unit of the left-selected modifier, with the same tech-level cap as components.
    /// Exclusive groups, requirements and forbidden types are not checked here. `LoadItems`
    /// disables those buttons, and `CalculateWeaponStats` later drops modifiers whose requirement
    /// is missing or whose weapon type is forbidden.
    /// </summary>
    public void AddModifier() {
        if(selectedMod < 0) return;

        if(TotalComponents() >= PChar.TechLevel()) {
            ipc.ShowWarning(Lang.Get(6, 2), 1, true); // :6:2:Tech level required.
            return;
        }

        WeaponModifier comp = Crafting.GetWeaponModifier(selectedMod);

        SelectedItems nItem = new SelectedItems();
        nItem.id = comp.id;
        nItem.qnt = 1;

        int i = 0;
        int index = -1;
        while(i < currModifiers.Count && index < 0) {
            if(currModifiers[i].id == comp.id) index = i;
            i++;
        }

        if(index >= 0) {
            nItem = currModifiers[index];
            // `allowedInstances` caps the stack. With a value of 1, a second add is ignored
            // without a warning.
            if(nItem.qnt == comp.allowedInstances) return;
            nItem.qnt++;
            currModifiers[index] = nItem;
        } else {
            currModifiers.Add(nItem);
        }

        usingPresetIndex = -1;
        SortComponents();
        FindPresetWithCurrentParameters();
        CalculateAll(true);
    }

    /// <summary>
    /// Pairwise swap sort. Non-booster components move ahead of boosters, and boosters end up in
    /// ascending id order; modifiers are sorted by ascending id. Modifier order matters because
    /// each modifier in `CalculateWeaponStats` wraps the name built so far, so sorting fixes the
    /// order of the name prefixes.
    /// </summary>
    public void SortComponents() {
        // components:
        SelectedItems temp;
        if(currComponents != null) {
            for(int i = 0; i < currComponents.Count - 1; i++) {
                for(int j = i + 1; j < currComponents.Count; j++) {
                    WeaponComponent wc1, wc2;
                    wc1 = Crafting.GetWeaponComponent(currComponents[i].id);
                    wc2 = Crafting.GetWeaponComponent(currComponents[j].id);

                    // Booster status is judged by `type` here, whereas most other methods use
                    // `isBooster`.
                    if(wc1.type == WeaponType.Booster && wc2.type != WeaponType.Booster) {
                        temp = currComponents[i];
                        currComponents[i] = currComponents[j];
                        currComponents[j] = temp;
                    }

                    if(wc1.type == WeaponType.Booster && wc2.type == WeaponType.Booster) {
                        if(currComponents[i].id > currComponents[j].id) {
                            temp = currComponents[i];
                            currComponents[i] = currComponents[j];
                            currComponents[j] = temp;
                        }
                    }
                }
            }
        }

        // modifiers:
        if(currModifiers != null) {
            for(int i = 0; i < currModifiers.Count - 1; i++) {
                for(int j = i + 1; j < currModifiers.Count; j++) {
                    if(currModifiers[i].id > currModifiers[j].id) {
                        temp = currModifiers[i];
                        currModifiers[i] = currModifiers[j];
                        currModifiers[j] = temp;
                    }
                }
            }
        }
    }

    // Right side -> Remove modifiers:
    public void RemoveModifier() {
        bool isTemporary = false;

        if(selectedMod2 < 0) {
            if(selModifiersPanel.childCount > 0) {
                selectedMod2 = selModifiersPanel.GetChild(0).GetComponent<WeaponModifierSlot>().id;
                isTemporary = true;
            } else return;
        }

        WeaponModifier comp = Crafting.GetWeaponModifier(selectedMod2);
        // Same decrement-or-remove rule as `RemoveComponent`. A modifier that is some core's
        // `defaultModification` is added back by `VerifyDefaultModifier` on the next
        // `CalculateAll`.
        for(int i = 0; i < currModifiers.Count; i++) {
            if(currModifiers[i].id == comp.id) {
                if(currModifiers[i].qnt == 1) {
                    currModifiers.RemoveAt(i);
                    selectedMod2 = -1;
                } else {
                    SelectedItems cItem = currModifiers[i];
                    cItem.qnt--;
                    currModifiers[i] = cItem;
                }
            }
        }

        if(isTemporary) {
            selectedMod2 = -1;
        }

        usingPresetIndex = -1;
        SortComponents();
        FindPresetWithCurrentParameters();
        CalculateAll(true);
    }

    /// <summary>
    /// Right-list modifier click. It clears only the right-side modifier highlights
    /// (`DeselectItems2` mode 2) before lighting this row.
    /// </summary>
    public void SelectModifier2(int id, int index) {
        if(id == -1) {
            return;
        }

        var tempMod = Crafting.GetWeaponModifier(id);
        if(tempMod != null) {
            DeselectItems2(2);
            selModifiersPanel.GetChild(index).Find("Button").Find("SelectImage").gameObject.SetActive(true);
            selectedMod2 = id;
        }
    }

    /// <summary>
    /// True when at least one entry is a non-booster. `BuildWeapon`, `ShowWeaponStats` and
    /// `LoadItems` all require this.
    /// </summary>
    private bool HasWeaponCore() {
        for(int i = 0; i < currComponents.Count; i++) {
            if(Crafting.GetWeaponComponent(currComponents[i].id).isBooster == 0) return true;
        }
        return false;
    }

    /// <summary>
    /// Stores the lookup result as is; the rest of the class treats -1 as "no matching preset".
    /// </summary>
    private void FindPresetWithCurrentParameters() {
        usingPresetIndex = GameData.data.FindWeaponPresetIndex(currComponents, currModifiers);
    }

    /// <summary>
    /// Runs every check before touching credits or cargo, so a refused build changes nothing. The
    /// preset lookup comes first so that a design equal to a stored preset reuses that weapon index
    /// instead of registering a duplicate.
    /// </summary>
    public void BuildWeapon() {
        FindPresetWithCurrentParameters();

        if(currWeapon.damage <= 0 || currComponents.Count < 1) return;

        // An weapon must have a weapon core:
        if(!HasWeaponCore()) return;

        if(currWeapon.techLevel > PChar.TechLevel()) {
            ipc.ShowWarning(Lang.Get(5, 72), 1, true); // :5:72:You should increase your tech level before building this item.
            return;
        }

        // check tech limit
        if(TotalComponents() > PChar.TechLevel()) {
            ipc.ShowWarning(Lang.Get(6, 2), 1, true); // :6:2:Tech level required.
            return;
        }

        // check money
        float price = GetCraftingCost();
        if(cargoSystem.credits < price) {
            ipc.ShowWarning(Lang.Get(6, 34), 1, true); // :6:34:You don't have enough credits for this work. Find a place to pawn your unnecessary items!
            return;
        }

        // check mats
        int inventoryID = transform.parent.GetComponent<DockingUI>().station.id;
        Station station = transform.parent.GetComponent<DockingUI>().station;
        bool enoughMats = true;
        foreach(CraftMaterial mat in currWeapon.materials) {
            if(cargoSystem.CheckCargoItemQuantity(3, mat.itemID, inventoryID, true) < mat.quantity) enoughMats = false;
        }
        if(!enoughMats) {
            InfoPanelControl.inst.ShowWarning(Lang.Get(5, 379), 1, true); // :5:379:You don't have the resources for this task.
            return;
        }

        // Determine rarity:
        int rarity = 1;
        if(PChar.Char.SK[34] == 1) { // Mixing
            if(station != null && PChar.GetRepRank(station.factionIndex) >= 1) rarity++; // An rarity rank higher for friendlies to factions that has this station.
        }

        // Create weapon:
        if(currWeapon.compType == WeaponCompType.BeamWeaponObject) currWeapon.speed = 10000;
        currWeapon.dropLevel = DropLevel.DontDrop;

        // Consume mats:
        foreach(CraftMaterial m in currWeapon.materials) cargoSystem.ConsumeItem(3, m.itemID, m.quantity, inventoryID);
        // Reduce price:
        cargoSystem.credits -= price;

        // The finished item goes to the ship (`inventoryID` -1) when its space fits the free
        // cargo; otherwise it goes to the station inventory used for materials.
        if(cargoSystem.FreeSpace(false) >= currWeapon.space) inventoryID = -1;

        int newID;
        // Preset branch: it reuses the preset's weapon and stored weapon index, and shows its
        // name.
        if(usingPresetIndex >= 0) {
            WeaponPreset preset = GameData.data.GetWeaponPreset(usingPresetIndex);
            if(preset.Weapon != null) currWeapon = preset.Weapon;
            resultWeaponName.text = currWeapon.name;
            newID = preset.weaponIndex;
        } else {
            // Must create it:
            if(resultWeaponName.text.Length > 34) resultWeaponName.text = resultWeaponName.text.Remove(34);

            currWeapon.name = resultWeaponName.text;
            newID = GameData.data.AddWeaponData(currWeapon);
            currWeapon.index = newID;
            
            int newPresetIndex = GameData.data.AddWeaponPreset(new WeaponPreset(newID, currComponents, currModifiers));
            ShowWeaponPresets(newPresetIndex + 1);
            currWeapon = GameData.data.GetWeaponPreset(newPresetIndex).Weapon; // the dropdown's preset load rebuilt it under the default name
        }

        // Stores one unit of the weapon at the rarity computed above.
        cargoSystem.StoreItem(1, newID, rarity, 1, 0, inventoryID);

        // Earn XP:
        PChar.EarnXP(currWeapon.price(rarity) * 0.12f, 0, currWeapon.itemLevel);

        SoundSys.PlaySound(SoundID.Loot, true);
        SideInfo.AddMsg(Lang.Get(6, 68, "<b>" + currWeapon.GetNameModified(rarity, 1) + "</b>")); // Weapon %1 built.
        PChar.TechLevelUp(currWeapon.techLevel, 0, -0.2f + PChar.Char.techLevelXpMod);

        // update the item list:
        CalculateAll(usingPresetIndex >= 0);
    }

    /// <summary>
    /// The static flag makes the three loads happen once per run, for every instance and for the
    /// static caller.
    /// </summary>
    private static void ValidateStaticObjects() {
        if(!loadedStaticObjects) {
            weaponObj = Resources.Load("Crafting/Weapon") as GameObject;
            beamWeaponObj = Resources.Load("Crafting/Beam Weapon") as GameObject;
            missleObj = Resources.Load("Crafting/Missle") as GameObject;
            loadedStaticObjects = true;
        }
    }

    /// <summary>
    /// Static, so it needs no crafting screen. It returns early when `transDest` is null. Beam and
    /// missile compTypes use their own prefabs; every other compType uses the plain weapon prefab.
    /// The object is placed at `transDest`'s pose and parented under its "Weapons" child.
    /// `Load(true)` runs last, so all fields must be set before it.
    /// </summary>
    public static void AddWeaponToShip(TWeapon weap, sbyte slot, int rarity, KeyCode key, Transform transDest, int ewdIndex = -1, bool isPlayer = false, float delayTime = 0, SpaceShip ss = null) {
        if(transDest == null) {
            Debug.Log("ERROR on AddWeaponToShip - No destination transform");
            return;
        }
        ValidateStaticObjects();

        // Create object:
        GameObject baseObj = weaponObj;

        switch (weap.compType) {
            case WeaponCompType.BeamWeaponObject: baseObj = beamWeaponObj; break;
            case WeaponCompType.MissileObject: baseObj = missleObj; break;
        }

        GameObject newObj = GameObject.Instantiate(baseObj, transDest.position, transDest.rotation);
        newObj.transform.SetParent(transDest.Find("Weapons"));
        newObj.name = weap.name;
        Weapon w = newObj.GetComponent<Weapon>();

        // Create weapon:
        w.wRef = weap;
        w.rarity = rarity;
        w.equipedWeaponDataIndex = ewdIndex;
        // Both the projectile prefab and its pool index are resolved from the same
        // `projectileName`.
        w.projectileRef = ObjManager.GetProj("Projectiles/" + weap.projectileName);
        w.projectileIndex = GameManager.instance.GetProjectilePoolIndex(weap.projectileName);

        w.audioToPlay = ObjManager.GetAudio("Audio/" + weap.audioName);
        // The size vector depends on compType: a plain weapon is (s, 1, s), a beam is (1, 0.8·s,
        // 1) and a missile is uniform. Example: s = 1.2 gives a beam of (1, 0.96, 1).
        if(weap.compType == WeaponCompType.WeaponObject) w.size = new Vector3(weap.size, 1, weap.size);
        if(weap.compType == WeaponCompType.BeamWeaponObject) {
            // Each beam weapon gets its own instantiated laser beam, looked up by `beamName`.
            LaserBeam beam = GameObject.Instantiate(ObjManager.GetLaser("Projectiles/LaserBeams/" + weap.beamName));
            newObj.GetComponent<BeamWeapon>().baseLaserBeamObject = beam;
            w.size = new Vector3(1, weap.size * 0.8f, 1);
        }
        if(weap.compType == WeaponCompType.MissileObject) w.size = new Vector3(weap.size, weap.size, weap.size);
        w.key = key;
        w.delayTime = delayTime;
        w.weaponSlotIndex = slot;

        // Load everything:
        w.Load(true);
    }

    #region UI METHODS

    /// <summary>
    /// Fills the right-hand panels from the selection lists. It reuses existing rows, clones a row
    /// when it runs out and hides the leftovers. An entry whose lookup returns null is skipped and
    /// takes no row.
    /// </summary>
    private void UpdateRightPanels() {
        string s = string.Empty;
        int i = 0;
        Vector2 nSize;

        // Components:
        for(int j = 0; j < currComponents.Count; j++) {
            WeaponComponent comp = Crafting.GetWeaponComponent(currComponents[j].id);

            if(comp != null) {
                if(i >= selComponentsPanel.childCount) {
                    // Right-side rows are cloned with mode 2; the left lists set their rows to
                    // mode 1 in `LoadItems`.
                    Instantiate(componentSlot, selComponentsPanel).GetComponent<WeaponComponentSlot>().mode = 2;
                }

                // A count prefix appears only above 1: a quantity of 3 shows "(3) " before the
                // name.
                s = currComponents[j].qnt > 1 ? "(" + currComponents[j].qnt + ") " : "";
                selComponentsPanel.GetChild(i).GetChild(0).GetComponentInChildren<Text>(true).text = "<color=white>" + s + comp.componentName + "</color>";
                if(comp.sprite != null) {
                    selComponentsPanel.GetChild(i).GetChild(0).Find("Image").GetComponent<Image>().sprite = comp.sprite;
                }

                // Slot:
                selComponentsPanel.GetChild(i).GetComponent<WeaponComponentSlot>().componentIndex = i;
                selComponentsPanel.GetChild(i).GetComponent<WeaponComponentSlot>().id = comp.id;
                selComponentsPanel.GetChild(i).gameObject.SetActive(true);
                i++;
            }
        }

        for(int j = i; j < selComponentsPanel.childCount; j++) {
            selComponentsPanel.GetChild(j).gameObject.SetActive(false);
        }
        // The panel height comes from the list count, at 20 per entry plus 10. Example: three
        // entries give 70.
        nSize = new Vector2(selComponentsPanel.GetComponent<RectTransform>().sizeDelta.x, currComponents.Count * 20 + 10);
        selComponentsPanel.GetComponent<RectTransform>().sizeDelta = nSize;

        // Modifiers:
        i = 0;

        for(int j = 0; j < currModifiers.Count; j++) {
            WeaponModifier mod = Crafting.GetWeaponModifier(currModifiers[j].id);

            if(mod != null) {
                if(i >= selModifiersPanel.childCount) {
                    // create new one:
                    Instantiate(modifierSlot, selModifiersPanel).GetComponent<WeaponModifierSlot>().mode = 2;
                }

                s = currModifiers[j].qnt > 1 ? "(" + currModifiers[j].qnt + ") " : "";
                selModifiersPanel.GetChild(i).GetChild(0).GetComponentInChildren<Text>(true).text = "<color=white>" + s + mod.modifierName + "</color>";
                if(mod.sprite != null) {
                    selModifiersPanel.GetChild(i).GetChild(0).Find("Image").GetComponent<Image>().sprite = mod.sprite;
                }

                // Slot:
                selModifiersPanel.GetChild(i).GetComponent<WeaponModifierSlot>().modifierIndex = i;
                selModifiersPanel.GetChild(i).GetComponent<WeaponModifierSlot>().id = mod.id;
                selModifiersPanel.GetChild(i).gameObject.SetActive(true);
                i++;
            }
        }

        for(int j = i; j < selModifiersPanel.childCount; j++) {
            selModifiersPanel.GetChild(j).gameObject.SetActive(false);
        }
        nSize = new Vector2(selModifiersPanel.GetComponent<RectTransform>().sizeDelta.x, currModifiers.Count * 20 + 10);
        selModifiersPanel.GetComponent<RectTransform>().sizeDelta = nSize;
    }

    /// <summary>
    /// Rebuilds the left lists. The core is the last non-booster in the design. With no core, only
    /// cores are listed; once a core is chosen, that core and all boosters are listed. Rows are
    /// reused, and surplus rows are hidden.
    /// </summary>
    public void LoadItems() {
        int i;
        int j = 0;
        bool canCraft;
        Button btn;
        Text txt;
        Vector2 nSize;

        // Find if we have a weapon core on the components:
        WeaponComponent selectedBase = null;
        if(currComponents.Count > 0) {
            for(i = 0; i < currComponents.Count; i++) {
                WeaponComponent wc = Crafting.GetWeaponComponent(currComponents[i].id);
                if(wc.isBooster == 0) selectedBase = wc;
            }
        }

        // Components:
        j = 0;
        for(i = 0; i < Crafting.GetWeaponComponentsCount(); i++) {
            WeaponComponent wc = Crafting.GetWeaponComponent(i);

            if(wc != null) {
                bool isRightWeaponCore = wc == selectedBase;
                bool isBooster = wc.isBooster > 0;

                // This chooses which components are listed: the chosen core itself, any core while
                // none is chosen, and any booster once a core exists.
                if(isRightWeaponCore || selectedBase == null && !isBooster || selectedBase != null & isBooster) {
                    if(j >= componentsPanel.childCount) {
                        Instantiate(componentSlot).transform.SetParent(componentsPanel, false);
                    }

                    // Modify the object's parameters:
                    var wcs = componentsPanel.GetChild(j).GetComponent<WeaponComponentSlot>();
                    btn = componentsPanel.GetChild(j).GetChild(0).GetComponent<Button>();
                    txt = componentsPanel.GetChild(j).GetChild(0).GetComponentInChildren<Text>(true);
                    wcs.mode = 1;
                    wcs.componentIndex = j;
                    wcs.id = wc.id;
                    // Re-focuses the remembered button so the left selection stays visible after
                    // the rebuild.
                    if(selectedCompID == wc.id) {
                        // Select the button:
                        btn.Select();
                    }

                    txt.text = wc.componentName;
                    if(wc.sprite != null) {
                        componentsPanel.GetChild(j).GetChild(0).Find("Image").GetComponent<Image>().enabled = true;
                        componentsPanel.GetChild(j).GetChild(0).Find("Image").GetComponent<Image>().sprite = wc.sprite;
                    } else {
                        componentsPanel.GetChild(j).GetChild(0).Find("Image").GetComponent<Image>().enabled = false;
                    }

                    btn.interactable = true;
                    txt.color = ColorSys.colWhite;
                    // Greys any core other than the one found by the last stats calculation, as
                    // well as items above the player's tech level.
                    if(baseCompSelected >= 0 && wc.isBooster == 0 && baseCompSelected != wc.id) {
                        btn.interactable = false;
                        txt.color = ColorSys.colDarkGray;
                    }
                    if(wc.techLevel > PChar.TechLevel()) {
                        btn.interactable = false;
                        txt.color = ColorSys.colDarkGray;
                    }

                    componentsPanel.GetChild(j).gameObject.SetActive(true);
                    j++;
                }
            }
        }

        // Height is 17 per shown row plus 2. Example: five rows give 87.
        nSize = new Vector2(componentsPanel.GetComponent<RectTransform>().sizeDelta.x, j * 17 + 2);
        componentsPanel.GetComponent<RectTransform>().sizeDelta = nSize;
        for(; j < componentsPanel.childCount; j++) componentsPanel.GetChild(j).gameObject.SetActive(false);

        // Modifiers:
        j = 0;
        for(i = 0; i < Crafting.GetWeaponModifiersCount(); i++) {
            WeaponModifier wm = Crafting.GetWeaponModifier(i);

            if(wm != null) {
                if(j >= modifiersPanel.childCount) {
                    Instantiate(modifierSlot).transform.SetParent(modifiersPanel, false);
                }

                modifiersPanel.GetChild(j).GetComponent<WeaponModifierSlot>().mode = 1;
                modifiersPanel.GetChild(j).GetChild(0).GetComponentInChildren<Text>().text = wm.modifierName;
                if(wm.sprite != null) {
                    modifiersPanel.GetChild(j).GetChild(0).Find("Image").GetComponent<Image>().enabled = true;
                    modifiersPanel.GetChild(j).GetChild(0).Find("Image").GetComponent<Image>().sprite = wm.sprite;
                } else {
                    modifiersPanel.GetChild(j).GetChild(0).Find("Image").GetComponent<Image>().enabled = false;
                }
                // Modifier rows store the modifier index, while component rows store their row
                // position.
                modifiersPanel.GetChild(j).GetComponent<WeaponModifierSlot>().modifierIndex = i;
                modifiersPanel.GetChild(j).GetChild(0).GetComponent<Button>().interactable = true;
                modifiersPanel.GetChild(j).GetChild(0).GetComponentInChildren<Text>().color = ColorSys.colSilver;

                // A modifier is enabled only when a core exists, its required modifier (if any) is
                // already in the design, its exclusive group is free or held by itself, the weapon
                // type is not forbidden, and its tech level is within the player's.
                canCraft = false;
                if(HasWeaponCore()) {
                    if(wm.requiredModifier != null) {
                        if(HasRequiredModifier(wm.requiredModifier.id)) canCraft = true;
                    } else canCraft = true;
                }

                // Example: if group 3 holds modifier 7, other group-3 modifiers are greyed but 7
                // stays enabled so more units can be added.
                if(modGroupSelected[wm.exclusiveGroup] >= 0 && modGroupSelected[wm.exclusiveGroup] != wm.id) canCraft = false;
                // Reads `currWeapon.type` from the last `CalculateWeaponStats`, which is why
                // `CalculateAll` runs that first.
                if(wm.forbiddenComponents.Contains(currWeapon.type) || wm.techLevel > PChar.TechLevel()) canCraft = false;
                if(!canCraft) {
                    modifiersPanel.GetChild(j).GetChild(0).GetComponent<Button>().interactable = false;
                    modifiersPanel.GetChild(j).GetChild(0).GetComponentInChildren<Text>().color = ColorSys.colDarkGray;
                }

                modifiersPanel.GetChild(j).gameObject.SetActive(true);
                j++;
            }
        }

        nSize = new Vector2(modifiersPanel.GetComponent<RectTransform>().sizeDelta.x, j * 17 + 2);
        modifiersPanel.GetComponent<RectTransform>().sizeDelta = nSize;
        for(; j < modifiersPanel.childCount; j++) modifiersPanel.GetChild(j).gameObject.SetActive(false);
    }

    /// <summary>
    /// Left component click. A -1 index is ignored, the id is remembered for `AddComponent`, and
    /// only component highlights are cleared (`DeselectItems` mode 0).
    /// </summary>
    public void SelectComponent(int index, int id) {
        if(index == -1) {
            return;
        }

        var tempComp = Crafting.GetWeaponComponent(id);
        if(tempComp != null) {
            DeselectItems(0);
            selectedCompID = id;
        }
    }

    /// <summary>
    /// Linear search by id in the current modifier list.
    /// </summary>
    private bool HasRequiredModifier(int requiredModID) {
        for(int i = 0; i < currModifiers.Count; i++) {
            if(currModifiers[i].id == requiredModID) {
                return true;
            }
        }
        return false;
    }

    #endregion

    /// <summary>
    /// Rebuilds the weapon in five passes. Cores set the base values; boosters add to them or
    /// multiply them; modifiers whose requirement is gone or whose type is forbidden are dropped;
    /// the remaining modifiers scale the values; boosters covered by free slots give back space.
    /// With several cores, most base fields take the last core's values, while damage, space and
    /// materials keep accumulating.
    /// </summary>
    private void CalculateWeaponStats() {
        currWeapon = new TWeapon();
        currWeapon.index = 99999;
        currWeapon.materials = new List<CraftMaterial>();
        currWeapon.ammo = new TAmmo();

        baseCompSelected = -1;
        modGroupSelected = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        costMod = 0;

        int freeBoosters = 0;
        int coveredBoosters = 0;

        // Calculate weapon main parameters with Components:
        if(currComponents.Count > 0) {
            for(int i = 0; i < currComponents.Count; i++) {
                WeaponComponent comp = Crafting.GetWeaponComponent(currComponents[i].id);

                if(comp.isBooster == 0) {
                    // Main traits:
                    int qnt = currComponents[i].qnt;
                    // Each core unit grants one free booster slot for the space refund at the end.
                    freeBoosters += qnt;

                    if(comp.id <= 11) {
                        currWeapon.name = Lang.Get(9, (50 + comp.id)); // get Weapon name based on weapon ids.
                    } else {
                        if(comp.id == 16) currWeapon.name = Lang.Get(9, 74); // Thrust
                        if(comp.id == 17) currWeapon.name = Lang.Get(9, 75); // Slowing
                        if(comp.id == 18) currWeapon.name = Lang.Get(9, 76); // Freezing Ray
                        if(comp.id == 21) currWeapon.name = Lang.Get(9, 77); // Repairing Beam
                    }

                    currWeapon.type = comp.type;
                    currWeapon.aoe = comp.aoe;
                    // Damage scales linearly with core units: damage 10 at quantity 2 gives 20.
                    currWeapon.damage = comp.damage * qnt;
                    currWeapon.critChance = comp.crit;
                    currWeapon.armorPen = comp.armorPen;
                    currWeapon.massKiller = comp.massKiller;
                    currWeapon.rateOfFire = comp.rateOfFire;
                    currWeapon.chargeTime = comp.chargeTime;
                    currWeapon.chargedFireTime = comp.chargedFireTime;
                    currWeapon.range = comp.range;
                    currWeapon.boosterRangeMod = comp.boosterRangeMod;
                    currWeapon.speed = comp.speed;
                    currWeapon.boosterSpeedMod = comp.boosterSpeedMod;
                    // Turn speed is a third of the core's base speed, for example 300 gives 100.
                    currWeapon.turnSpeed = comp.speed / 3;
                    currWeapon.energyCostMod = comp.energyCostMod;
                    currWeapon.heatGenMod = comp.heatGenMod;
                    currWeapon.damageType = comp.damageType;
                    currWeapon.piercing = comp.piercing;
                    currWeapon.space += comp.Space * qnt;
                    currWeapon.spriteName = comp.sprite.name;
                    currWeapon.projectileName = comp.defaultProjectileName;
                    currWeapon.audioName = comp.defaultAudioName;
                    currWeapon.beamName = comp.defaultBeamName;
                    // Size grows 0.1 per core unit from 0.8: quantity 2 gives 1.0.
                    currWeapon.size = 0.8f + 0.1f * qnt;
                    if(comp.explodeOnMaxRange) currWeapon.explodeOnMaxRange = comp.explodeOnMaxRange;

                    currWeapon.ammo.itemID = comp.ammo.itemID;
                    // Ammo use per shot scales with core units.
                    currWeapon.ammo.qnt = qnt * comp.ammo.qnt;

                    // Add mats:
                    AddMaterials(comp.craftMaterials, qnt);

                    // Verify default modifier:
                    baseCompSelected = currComponents[i].id;
                    if(comp.defaultModification != null) {
                        VerifyDefaultModifier(comp.defaultModification);
                    }

                    // Verify special parameters:
                    if(comp.type == WeaponType.Missile) {
                        currWeapon.compType = WeaponCompType.MissileObject;
                        currWeapon.shortCooldown = 0.25f;
                    }
                    if(comp.type == WeaponType.Mine) currWeapon.compType = WeaponCompType.MineObject;
                    if(comp.type == WeaponType.Repair) currWeapon.compType = WeaponCompType.BeamWeaponObject;
                    if(currWeapon.techLevel < comp.techLevel) currWeapon.techLevel = comp.techLevel;
                }
            }

            // Calculate with boosters:
            {
                for(int i = 0; i < currComponents.Count; i++) {
                    WeaponComponent comp = Crafting.GetWeaponComponent(currComponents[i].id);
                    if(comp.isBooster > 0) {
                        // Main traits:
                        int qnt = currComponents[i].qnt;

                        // The flat booster damage is added first, then `damageMod` compounds per
                        // unit. Example: 20 + 5×2 = 30, then ×1.1² gives 36.3.
                        currWeapon.damage += comp.damage * qnt;
                        if(comp.damageMod != 1) currWeapon.damage *= Mathf.Pow(comp.damageMod, qnt);
                        currWeapon.critChance += comp.crit * qnt;
                        currWeapon.armorPen += comp.armorPen * qnt;
                        if(comp.massKiller) currWeapon.massKiller = comp.massKiller;
                        currWeapon.rateOfFire += comp.rateOfFire * qnt;
                        currWeapon.chargeTime += comp.chargeTime * qnt;
                        currWeapon.chargedFireTime += comp.chargedFireTime * qnt;
                        // The range bonus is scaled by the core's `boosterRangeMod` and truncated
                        // before multiplying by quantity. Example: 100 × 1.5 = 150, and ×2 units
                        // adds 300. Speed follows the same rule.
                        currWeapon.range += (int) (comp.range * currWeapon.boosterRangeMod) * qnt;
                        currWeapon.speed += (int) (comp.speed * currWeapon.boosterSpeedMod) * qnt;
                        currWeapon.energyCostMod *= Mathf.Pow(comp.energyCostMod, qnt);
                        currWeapon.heatGenMod *= Mathf.Pow(comp.heatGenMod, qnt);
                        currWeapon.space += comp.Space * qnt;
                        if(currWeapon.techLevel < comp.techLevel) currWeapon.techLevel = comp.techLevel;

                        // Add mats:
                        AddMaterials(comp.craftMaterials, qnt);

                        // Quantity in use:
                        coveredBoosters += qnt;
                    }
                }
            }
        }

        // Remove modifiers without the required modifier:
        int kk = 0;
        while(kk < currModifiers.Count) {
            WeaponModifier mod = Crafting.GetWeaponModifier(currModifiers[kk].id);
            if(mod.requiredModifier != null && !HasRequiredModifier(mod.requiredModifier.id) || mod.forbiddenComponents.Contains(currWeapon.type)) {
                currModifiers.RemoveAt(kk);
            } else {
                kk++;
            }
        }

        // Calculate wiith modifiers:
        float finalSpaceMod = 1; // = for the Armazenamento skill.
        freeBoosterMod = 1;
        {
            for(int i = 0; i < currModifiers.Count; i++) {
                WeaponModifier mod = Crafting.GetWeaponModifier(currModifiers[i].id);
                int qnt = currModifiers[i].qnt;

                // Main traits:
                currWeapon.damage *= 1 + mod.damageModAdd * qnt;
                currWeapon.damage *= Mathf.Pow(mod.damageModMulti, qnt);
                currWeapon.aoe += mod.aoeMod * qnt;
                currWeapon.critChance += mod.crit * qnt;
                currWeapon.armorPen += mod.armorPen * qnt;
                if(mod.massKiller) currWeapon.massKiller = mod.massKiller;
                currWeapon.rateOfFire *= Mathf.Pow(mod.rateOfFireMod, qnt);
                // `burst` is replaced, not summed, so the last modifier with a burst wins.
                if(mod.burst > 0) currWeapon.burst = (sbyte) (mod.burst * qnt);
                currWeapon.chargeTime += mod.chargeTime * qnt;
                currWeapon.chargedFireTime += mod.chargedFireTime * qnt;
                currWeapon.chargedFireCooldown += mod.chargedFireCooldown * qnt;
                if(mod.fluxDamageMod != 0) currWeapon.fluxDamageMod *= mod.fluxDamageMod;
                // Range and speed are truncated to whole numbers after each modifier.
                currWeapon.range = (int) (currWeapon.range * Mathf.Pow(mod.rangeMod, qnt));
                currWeapon.speed = (int) (currWeapon.speed * Mathf.Pow(mod.speedMod, qnt));
                currWeapon.energyCostMod *= Mathf.Pow(mod.energyCostMod, qnt);
                currWeapon.heatGenMod *= Mathf.Pow(mod.heatGenMod, qnt);
                currWeapon.space *= Mathf.Pow(mod.spaceMod, qnt);
                freeBoosterMod *= Mathf.Pow(mod.freeBoosterMod, qnt);

                // Unlike `space` above, this takes `spaceMod` once per entry regardless of
                // quantity. It scales the booster space refund.
                finalSpaceMod *= mod.spaceMod;
                // Beam width growth uses exponent 1.5·qnt when `sizeMod` exceeds 1. Example: 1.2
                // at one unit gives about ×1.31.
                if(currWeapon.compType == WeaponCompType.BeamWeaponObject && mod.sizeMod > 1) { // Beam width growing is too much?
                    currWeapon.size *= Mathf.Pow(mod.sizeMod, qnt * 1.5f);
                } else {
                    currWeapon.size *= Mathf.Pow(mod.sizeMod, qnt);
                }

                // Ammo parameters:
                if(currWeapon.ammo.itemID > -1) {
                    // Ammo use is rounded and kept at least 1 whenever the weapon uses ammo
                    // (`itemID` above -1).
                    currWeapon.ammo.qnt = Mathf.RoundToInt(currWeapon.ammo.qnt * Mathf.Pow(mod.ammoCostMod, qnt));
                    if(currWeapon.ammo.qnt < 1) currWeapon.ammo.qnt = 1;
                }

                // Mods cost:
                if(mod.materialCostMod != 1) AlterMaterials(currWeapon.materials, Mathf.Pow(mod.materialCostMod, qnt));

                costMod += mod.valueCost * qnt;

                // Modifier flags:
                if(mod.canHitProjectiles) currWeapon.canHitProjectiles = true;
                if(mod.timedFuse) currWeapon.timedFuse = true;
                if(mod.autoTargeting) currWeapon.autoTargeting = true;

                modGroupSelected[mod.exclusiveGroup] = mod.id;

                // Each listed id wraps the current name, so the applied prefixes follow the sorted
                // modifier order.
                switch(mod.id) {
                    case 0: currWeapon.name = Lang.Get(5, 126, currWeapon.name); break; //Toggle:5:126:Improved %1
                    case 1: currWeapon.name = Lang.Get(5, 127, currWeapon.name); break; //Toggle:5:127:Overclocked %1
                    case 2:
                        if(qnt < 3) currWeapon.name = Lang.Get(5, 128, currWeapon.name); //Toggle:5:128:Dual %1
                        else currWeapon.name = Lang.Get(5, 129, currWeapon.name); //Toggle:5:129:Vulcan %1
                        break;
                    case 3: currWeapon.name = Lang.Get(5, 360, currWeapon.name); break; //Toggle:5:360:Fission %1
                    case 4: currWeapon.name = Lang.Get(5, 131, currWeapon.name); break; //Toggle:5:131:Beam %1
                    case 5: currWeapon.name = Lang.Get(5, 132, currWeapon.name); break; //Toggle:5:132:Direct %1
                    case 6: currWeapon.name = Lang.Get(5, 133, currWeapon.name); break; //Toggle:5:133:Lobbing %1
                    case 7: currWeapon.name = Lang.Get(5, 134, currWeapon.name); break; //Toggle:5:134:Homing %1
                    case 9: currWeapon.name = Lang.Get(5, 215, currWeapon.name); break; //Toggle:5:215:Charged %1
                    case 10: currWeapon.name = Lang.Get(5, 130, currWeapon.name); break; //Toggle:5:130:Big %1 missile->rocket
                }

                // Modifier id 4 turns the weapon into a beam object.
                if(mod.id == 4) currWeapon.compType = WeaponCompType.BeamWeaponObject;
                if(currWeapon.techLevel < mod.techLevel) currWeapon.techLevel = mod.techLevel;
            }
        }


        #region Reduce space with boosters

        // Free slots are core units × `freeBoosterMod`, rounded. Example: 2 × 1.5 gives 3.
        freeBoosters = Mathf.RoundToInt(freeBoosters * freeBoosterMod);

        float boosterSpaceCut = PChar.Char.SK[35] == 1 ? 0.25f : 0.5f;  // For Armazenamento skill.
        if(coveredBoosters > freeBoosters) coveredBoosters = freeBoosters;
        // The refund covers at most the free slots. Example: 4 boosters, 3 free, `finalSpaceMod` 1
        // and cut 0.5 take 1.5 off the space.
        currWeapon.space -= coveredBoosters * (finalSpaceMod * boosterSpaceCut);

        #endregion Reduce space with boosters


        // Final modifications:
        if(currWeapon.size > 4) currWeapon.size = 4;
        // The tech level is at least the total unit count, modifiers included. Example: 6 units
        // give 6.
        if(currWeapon.techLevel < TotalComponents()) currWeapon.techLevel = (byte) TotalComponents();
    }

    /// <summary>
    /// Repeats the list once per unit, merging by `itemID` into new `CraftMaterial` entries, so the
    /// component's own list is left untouched. Example: `{itemID 7: 2}` at quantity 3 gives 6.
    /// </summary>
    private void AddMaterials(List<CraftMaterial> matList, int qnt) {
        for(int j = 0; j < qnt; j++) {
            foreach(CraftMaterial m in matList) {
                int i = 0;
                int index = -1;
                while(i < currWeapon.materials.Count && index < 0) {
                    if(currWeapon.materials[i].itemID == m.itemID) index = i;
                    i++;
                }

                if(index >= 0) {
                    currWeapon.materials[index].quantity += m.quantity;
                } else {
                    CraftMaterial cm = new CraftMaterial();
                    cm.itemID = m.itemID;
                    cm.quantity = m.quantity;
                    currWeapon.materials.Add(cm);
                }
            }
        }
    }

    /// <summary>
    /// Scales each quantity in place, truncated and floored at 1. Example: 3 × 0.5 gives 1, and 1 ×
    /// 0.3 also gives 1.
    /// </summary>
    private void AlterMaterials(List<CraftMaterial> matList, float multiplier) {
        for(int i = 0; i < matList.Count; i++) {
            matList[i].quantity = (int) (matList[i].quantity * multiplier);
            if(matList[i].quantity < 1) matList[i].quantity = 1;
        }
    }

    /// <summary>
    /// Blocks player keyboard input while the name field has focus. `ExitWeaponNameLabel` must run
    /// afterwards to restore it.
    /// </summary>
    public void EnterWeaponNameLabel() {
        pc.blockKeyboard = true;
    }

    public void ExitWeaponNameLabel() {
        pc.blockKeyboard = false;
    }

    /// <summary>
    /// Shows nothing for a design with no damage, no components or no core. Otherwise it writes
    /// stats, space, required materials, cost, unit count, free boosters and name.
    /// </summary>
    private void ShowWeaponStats(int rarity, bool updateWeaponName) {
        if(currWeapon.damage <= 0 || currComponents.Count < 1 || !HasWeaponCore()) {
            resultText1.text = "";
            return;
        }

        string text = "\n" + TWeapon.GetWeaponString(currWeapon, 1, true, false, pc.GetComponent<SpaceShip>(), null, compareItemRaw);

        text += "\n\n" + ColorSys.gray + Lang.Get(5, 151) + ": </color><b>" + currWeapon.space + "</b>\n"; // Weapon Space

        text += ColorSys.gray + "\n" + Lang.Get(5, 135) + ":</color>\n"; // Required Resources
        string matList = "";
        int inventoryID = transform.parent.GetComponent<DockingUI>().station.id;
        foreach(CraftMaterial mat in currWeapon.materials) {
            string color = ColorSys.infoNeg;
            // A material shows in silver only when the station inventory holds enough; otherwise
            // it uses the negative color.
            if(cargoSystem.CheckCargoItemQuantity(3, mat.itemID, inventoryID, inventoryID >= 0) >= mat.quantity) color = ColorSys.silver;
            if(matList == "") matList = color + "(" + mat.quantity + ")" + ItemDB.GetItemNameModified(mat.itemID, 1) + "</color>";
            else matList += "," + color + " (" + mat.quantity + ")" + ItemDB.GetItemNameModified(mat.itemID, 1) + "</color>";
        }
        text += matList;

        // crafting price:
        resultText1.text = text;
        float price = GetCraftingCost();
        resultText1.text += "\n\n " + Lang.Get(5, 197, MarketSystem.GetSimplePriceString2(price)); //AddGreen:5:197:Crafting cost: "+

        // Text 2: Weapon components:
        resultText2.text = Lang.Get(5, 136) + ": " + TotalComponents(); // Components
        // The remaining free boosters are core units × `freeBoosterMod`, minus booster units,
        // floored at 0. Example: 2 cores, modifier 1 and 1 booster show 1.
        int freeBoosters = Mathf.RoundToInt(TotalComponents(0) * freeBoosterMod);
        freeBoosters -= TotalComponents(1);
        if(freeBoosters < 0) freeBoosters = 0;
        freeBoosterText.text = Lang.Get(5, 363) + ":\n<b>" + (freeBoosters > 0 ? ColorSys.infoPos : ColorSys.mediumGray) + freeBoosters + "</color></b>";

        // Weapon Name:
        if(updateWeaponName) {
            // A new design shows the generated name. A preset shows its stored name wrapped in a
            // cyan color tag.
            if(usingPresetIndex == -1) {
                resultWeaponName.text = currWeapon.name;
            } else {
                var preset = GameData.data.GetWeaponPreset(usingPresetIndex);
                var weap = preset.Weapon;
                resultWeaponName.text = ColorSys.cyan + weap.name + "</color>";
            }
        }
    }

    /// <summary>
    /// Cost is the price at rarity 1 times `costMod`, plus 100. Example: price 800 and `costMod`
    /// 0.5 give 500.
    /// </summary>
    private float GetCraftingCost() {
        return (currWeapon.price(1) * costMod) + 100;
    }

    /// <summary>
    /// Adds one unit of the core's default modifier when it is absent, then re-sorts to keep id
    /// order.
    /// </summary>
    private void VerifyDefaultModifier(WeaponModifier mod) {
        // Verify components:
        bool existe = false;
        for(int i = 0; i < currModifiers.Count; i++) {
            if(currModifiers[i].id == mod.id) existe = true;
        }

        if(!existe) {
            SelectedItems nItem = new SelectedItems();
            nItem.id = mod.id;
            nItem.qnt = 1;
            currModifiers.Add(nItem);
            SortComponents();
        }
    }

    // Tooltip Methods:
    public void ActivateTooltip(int type, int id) {
        tooltip.showExtras = false;
        tooltip.showImageText = false;
        if(type == 1) {
            WeaponComponent comp = Crafting.GetWeaponComponent(id);
            if(comp != null) {
                int inventoryID = transform.parent.GetComponent<DockingUI>().station.id;
                tooltip.sprite = comp.sprite;
                string spritePadding = "               ";
                if(tooltip.sprite == null) spritePadding = "";
                tooltip.ShowItem(spritePadding + Crafting.GetWeaponComponentString(id, cargoSystem, inventoryID), false);
            }
        }
        if(type == 2) {
            WeaponModifier mod = Crafting.GetWeaponModifier(id);
            if(mod != null) {
                tooltip.sprite = mod.sprite;
                string spritePadding = "               ";
                if(tooltip.sprite == null) spritePadding = "";
                tooltip.ShowItem(spritePadding + Crafting.GetWeaponModifierString(id, currWeapon), false);
            }
        }
    }

    /// <summary>
    /// Null-guarded, so it is harmless if `Start` has not resolved the tooltip yet.
    /// </summary>
    public void DeactivateTooltip() {
        if(tooltip != null) tooltip.gameObject.SetActive(false);
    }

    // Deselectors
    private void DeselectItems(int mode) {
        if(mode <= 1) {
            for(int i = 0; i < componentsPanel.childCount; i++) {
                componentsPanel.GetChild(i).GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
            selectedCompID = -1;
        }

        if(mode >= 1) {
            for(int i = 0; i < modifiersPanel.childCount; i++) {
                modifiersPanel.GetChild(i).GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
            selectedMod = -1;
        }
    }

    /// <summary>
    /// Same mode rule as `DeselectItems`, but for the right-hand selected panels.
    /// </summary>
    private void DeselectItems2(int mode) {
        if(mode <= 1) {
            for(int i = 0; i < selComponentsPanel.childCount; i++) {
                selComponentsPanel.GetChild(i).GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
            selectedComp2 = -1;
        }

        if(mode >= 1) {
            for(int i = 0; i < selModifiersPanel.childCount; i++) {
                selModifiersPanel.GetChild(i).GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
            selectedMod2 = -1;
        }
    }

}
