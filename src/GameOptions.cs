/*
 * Holds player preferences as static fields backed by Unity PlayerPrefs, plus a default key
 * mapping kept in a binary file in the application data folder. The first call to a getter that
 * runs Validate reads every stored value, using a fallback for any missing key. It then sets a
 * flag so later calls return at once. Setters write the field and its PlayerPrefs key together.
 * Public fields such as the colors and friendlyFire are read directly, so they hold their stored
 * values only after some Validate-calling getter has run. KeyMapping defines the key file format,
 * and LoadDefaultKeys falls back to a fresh KeyMapping when the file is absent or unreadable.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GameOptions {
    /// <summary>
    /// Stored as 0 or 1 rather than a bool, matching the int kept in PlayerPrefs.
    /// </summary>
    public static int friendlyFire = 0;
    public static bool colorblindMode = false;
    public static bool screenFade = false;

    /// <summary>
    /// Set by LoadDefaultKeys; SaveDefaultKeys writes whatever instance this field holds.
    /// </summary>
    public static KeyMapping defaultKeys;

    public static Color friendlyColor;
    public static Color neutralColor;
    public static Color hostileColor;
    public static Color alliedColor;
    public static Color attackDroneColor;
    public static Color repairDroneColor;
    public static float droneGlowIntensity;

    static bool autoSave;
    static int autoSaveTime;
    static bool floatingNumbers;
    static bool useGenericShipIcon;
    /// <summary>
    /// Indexed by market type minus one. Only index 2 (type 3) is loaded and saved; the other
    /// entries start at 0 on each load.
    /// </summary>
    static int[] marketOrder;
    /// <summary>
    /// Index order is 0 friendly, 1 neutral, 2 hostile, 3 allied, matching the four keys read in
    /// Validate.
    /// </summary>
    static bool[] showShipName;

    static string defaultKeysPath { get { return Application.dataPath + "/defaultKeys.dat"; } }

    /// <summary>
    /// Guards Validate so the PlayerPrefs reads and the key file load happen once.
    /// </summary>
    private static bool loaded = false;

    private static bool playAlarmSound = true;
    public static bool safeMusic;

    /// <summary>
    /// Lazy loader called at the top of most getters. It needs GameManager.instance to exist,
    /// because the drone colors are pushed to it as soon as they are read.
    /// </summary>
    private static void Validate() {
        if(loaded) {
            return;
        }

        // friendlyFire
        friendlyFire = PlayerPrefs.GetInt("FriendlyFire", 0);

        // colorblind
        colorblindMode = PlayerPrefs.GetInt("ColorblindMode", 0) == 1;

        // friendly color
        friendlyColor = PlayerPrefs.GetString("FriendlyColor", ColorSys.baseFriendlyColor.ToStringRGB()).ToColor();
        // The fallback colors are stored as RGB strings and parsed back with ToColor, so defaults
        // and saved values go through the same conversion.
        neutralColor = PlayerPrefs.GetString("NeutralColor", Color.yellow.ToStringRGB()).ToColor();
        hostileColor = PlayerPrefs.GetString("HostileColor", ColorSys.baseHostileColor.ToStringRGB()).ToColor();
        alliedColor = PlayerPrefs.GetString("AlliedColor", ColorSys.baseAlliedColor.ToStringRGB()).ToColor();

        // With no saved value, repair drones share the base friendly color and attack drones the
        // base hostile color.
        repairDroneColor = PlayerPrefs.GetString("RepairDroneColor", ColorSys.baseFriendlyColor.ToStringRGB()).ToColor();
        attackDroneColor = PlayerPrefs.GetString("AttackDroneColor", ColorSys.baseHostileColor.ToStringRGB()).ToColor();
        droneGlowIntensity = PlayerPrefs.GetFloat("DroneGlowIntensity", 5f);
        GameManager.instance.UpdateDroneEmissiveColors();

        // screenFade
        screenFade = PlayerPrefs.GetInt("ScreenFade", 1) == 1;

        // autoSave
        autoSave = PlayerPrefs.GetInt("AutoSave", 1) == 1;
        // The value is in minutes; AutoSaveTimeInSeconds multiplies it by 60.
        autoSaveTime = PlayerPrefs.GetInt("AutoSaveTime", 4);
        floatingNumbers = PlayerPrefs.GetInt("FloatingNumbers", 1) == 1;
        useGenericShipIcon = PlayerPrefs.GetInt("UseGenericShipIcon", 0) == 1;

        marketOrder = new int[4];
        marketOrder[2] = PlayerPrefs.GetInt("marketOrder_Item", 5);

        showShipName = new bool[4];
        showShipName[0] = PlayerPrefs.GetInt("showFriendlyShipNames", 1) == 1;
        showShipName[1] = PlayerPrefs.GetInt("showNeutralShipNames", 1) == 1;
        showShipName[2] = PlayerPrefs.GetInt("showHostileShipNames", 1) == 1;
        showShipName[3] = PlayerPrefs.GetInt("showAlliedShipNames", 1) == 1;

        playAlarmSound = PlayerPrefs.GetInt("PlayAlarmSound", 1) == 1;
        safeMusic = PlayerPrefs.GetInt("SafeMusic", 0) == 1;

        // The key mapping is loaded with the preferences, so the first getter call can also touch
        // the file system.
        LoadDefaultKeys();
        
        // Set only after every step succeeds, so an exception above leaves loaded false and the
        // next getter retries the whole load.
        loaded = true;
    }

    public static void LoadDefaultKeys() {
        // Starts as true so that a missing file also ends in a fresh default mapping.
        bool loadingError = true;
        
        if(File.Exists(defaultKeysPath)) {
            // A false result covers both a read exception and a marker mismatch, where Read
            // returns null.
            loadingError = !LoadDefaultKeysFromFile();
        }

        if(loadingError) {
            // The constructor fills in defaults from EquipmentDB.
            defaultKeys = new KeyMapping();
        }
    }

    public static bool LoadDefaultKeysFromFile() {
        // Opened outside the try, so a failure while opening the file is not caught here and
        // reaches the caller.
        Stream openFile = File.Open(defaultKeysPath, FileMode.Open);
        BinaryReader reader = new BinaryReader(openFile);

        try {
            defaultKeys = KeyMapping.Read(reader);
        } catch (System.Exception) {
            Debug.Log("ERROR loading default keys file!");
            openFile.Close();
            return false;
        }

        openFile.Close();

        // Read returns null when the marker string differs, and that turns into false here.
        return defaultKeys != null;
    }

    public static void SaveDefaultKeys() {
        // File.Create truncates an existing file, so the whole mapping is rewritten on every save.
        Stream SaveFileStream = File.Create(defaultKeysPath);
        BinaryWriter writer = new BinaryWriter(SaveFileStream);
        // Requires defaultKeys to be non-null, which LoadDefaultKeys ensures once it has run.
        defaultKeys.Write(writer);
        writer.Flush();
        SaveFileStream.Close();
    }

    /// <summary>
    /// Reads colorblindMode directly without Validate. For example, rarity 3 gives a gray "[" then
    /// "T3" then a gray "]" and a trailing space when colorblind mode is on, and an empty string
    /// otherwise.
    /// </summary>
    public static string GetColorblindTier(int rarity) {
        
        if(colorblindMode) {
            return "<color=#676767>[</color>T" + rarity + "<color=#676767>]</color> ";
        }

        return "";
    }

    /// <summary>
    /// Modes 0, 1 and 2 map to their own language entries; any other value returns an empty string.
    /// </summary>
    public static string GetGameMode(int mode) {
        string str = string.Empty;

        if(mode == 0) {
            str = Lang.Get(0, 375);
        }
        if(mode == 1) {
            str = Lang.Get(0, 279);
        }
        if(mode == 2) {
            str = Lang.Get(0, 373);
        }

        return str;
    }

    /// <summary>
    /// Returns true only when the player has loot sound warnings enabled and the item is type 4
    /// with any ID, or type 3 with ID 24.
    /// </summary>
    public static bool PlayLootWarningSound(int itemType, int itemID) {
        if(!PChar.HasLootSoundWarning()) {
            return false;
        }

        // warning for ammo swap
        if(itemType == 4) {
            return true;
        }
        // windfall points
        if(itemType == 3 && itemID == 24) {
            return true;
        }

        return false;
    }

    public static bool GetFloatingNumbers() {
        Validate();
        return floatingNumbers;
    }
    public static bool GetUseGenericShipIcon() {
        Validate();
        return useGenericShipIcon;
    }

    /// <summary>
    /// The type is 1-based, so type 3 reads index 2; a type outside 1 to 4 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static int GetMarketOrder(int type) {
        Validate();
        return marketOrder[type - 1];
    }
    
    /// <summary>
    /// For type 3 the order cycles 0 to 8: from 8 it goes to 9 and wraps to 0. Other types count up
    /// without a limit, and their values are kept only in memory because SaveMarketOrders stores
    /// index 2 alone.
    /// </summary>
    public static void IncreaseMarketOrder(int type) {
        Validate();
        int index = type - 1;

        int newOrder = marketOrder[index];
        newOrder++;

        if(type == 3 && newOrder > 8) {
            newOrder = 0;
        }

        marketOrder[index] = newOrder;


        SaveMarketOrders();
    }

    static void SaveMarketOrders() {
        PlayerPrefs.SetInt("marketOrder_Item", marketOrder[2]);
    }

    /// <summary>
    /// Permadeath games never auto-save, whatever the stored setting; GameData.data must be set
    /// before this is called.
    /// </summary>
    public static bool AutoSave() {
        Validate();

        if(GameData.data.permadeath) {
            return false;
        }

        return autoSave;
    }
    
    public static int AutoSaveTime() {
        Validate();
        return autoSaveTime;
    }
    
    /// <summary>
    /// With the default of 4 minutes this returns 240.
    /// </summary>
    public static int AutoSaveTimeInSeconds() {
        Validate();
        return autoSaveTime * 60;
    }
    
    /// <summary>
    /// Setters like this one skip Validate. A later first Validate reads PlayerPrefs, which already
    /// hold the new value, so the setting is not lost.
    /// </summary>
    public static void SetAutoSave(bool mode) {
        autoSave = mode;
        PlayerPrefs.SetInt("AutoSave", mode ? 1 : 0);
    }
    
    /// <summary>
    /// Values below 1 are raised to 1, so 0 or -5 both store 1. The game manager is then told the
    /// new interval in seconds, for example 60 for 1.
    /// </summary>
    public static void SetAutoSaveTime(int newTime) {
        autoSaveTime = newTime;
        if(autoSaveTime < 1) {
            autoSaveTime = 1;
        }

        PlayerPrefs.SetInt("AutoSaveTime", autoSaveTime);

        GameManager.AdjustAutoSaveTime(AutoSaveTimeInSeconds());
    }

    public static void SetFriendlyFire(bool mode) {
        friendlyFire = mode ? 1 : 0;
        PlayerPrefs.SetInt("FriendlyFire", friendlyFire);
    }

    public static void SetColorblind(bool mode) {
        colorblindMode = mode;
        PlayerPrefs.SetInt("ColorblindMode", mode ? 1 : 0);
    }

    public static void SetFriendlyColor(Color newColor) {
        friendlyColor = newColor;
        PlayerPrefs.SetString("FriendlyColor", friendlyColor.ToStringRGB());
    }

    public static void SetNeutralColor(Color newColor) {
        neutralColor = newColor;
        PlayerPrefs.SetString("NeutralColor", neutralColor.ToStringRGB());
    }

    public static void SetHostileColor(Color newColor) {
        hostileColor = newColor;
        PlayerPrefs.SetString("HostileColor", hostileColor.ToStringRGB());
    }

    public static void SetAlliedColor(Color newColor) {
        alliedColor = newColor;
        PlayerPrefs.SetString("AlliedColor", alliedColor.ToStringRGB());
    }
    
    public static void SetRepairDroneColor(Color newColor) {
        repairDroneColor = newColor;
        PlayerPrefs.SetString("RepairDroneColor", repairDroneColor.ToStringRGB());
    }

    public static void SetAttackDroneColor(Color newColor) {
        attackDroneColor = newColor;
        PlayerPrefs.SetString("AttackDroneColor", attackDroneColor.ToStringRGB());
    }

    /// <summary>
    /// Stored as given, with no range check.
    /// </summary>
    public static void SetDroneGlowIntensity(float newIntensity) {
        droneGlowIntensity = newIntensity;
        PlayerPrefs.SetFloat("DroneGlowIntensity", droneGlowIntensity);
    }


    public static void SetScreenFade(bool mode) {
        screenFade = mode;
        PlayerPrefs.SetInt("ScreenFade", mode ? 1 : 0);
    }
    
    public static void SetFloatingNumbers(bool mode) {
        floatingNumbers = mode;
        PlayerPrefs.SetInt("FloatingNumbers", mode ? 1 : 0);
    }
    public static void SetUseGenericShipIcon(bool mode) {
        useGenericShipIcon = mode;
        PlayerPrefs.SetInt("UseGenericShipIcon", mode ? 1 : 0);
    }

    /// <summary>
    /// The mode uses the same 0 to 3 order as showShipName.
    /// </summary>
    public static bool ShowShipName(int mode) {
        Validate();
        return showShipName[mode];
    }
    
    /// <summary>
    /// showShipName is only created in Validate, so these setters need a Validate-calling getter to
    /// have run first.
    /// </summary>
    public static void SetShowFriendlyNames(bool mode) {
        showShipName[0] = mode;
        PlayerPrefs.SetInt("showFriendlyShipNames", mode ? 1 : 0);
    }
    
    public static void SetShowNeutralNames(bool mode) {
        showShipName[1] = mode;
        PlayerPrefs.SetInt("showNeutralShipNames", mode ? 1 : 0);
    }
    
    public static void SetShowHostileNames(bool mode) {
        showShipName[2] = mode;
        PlayerPrefs.SetInt("showHostileShipNames", mode ? 1 : 0);
    }
    
    public static void SetShowAlliedNames(bool mode) {
        showShipName[3] = mode;
        PlayerPrefs.SetInt("showAlliedShipNames", mode ? 1 : 0);
    }

    public static bool GetAlarmSound() {
        Validate();
        return playAlarmSound;
    }
    
    public static void SetAlarmSound(bool mode) {
        playAlarmSound = mode;
        PlayerPrefs.SetInt("PlayAlarmSound", mode ? 1 : 0);
    }
    
    public static void SetSafeMusic(bool mode) {
        safeMusic = mode;
        PlayerPrefs.SetInt("SafeMusic", mode ? 1 : 0);
    }
}

/// <summary>
/// Maps equipment IDs to keys, plus fixed keys for launching and docking a ship. It reads and
/// writes a binary format made of a marker string, the two ship keys as ints, a count, and then
/// that many pairs of ID and key.
/// </summary>
[System.Serializable]
public class KeyMapping {
    /// <summary>
    /// Written first. Read rejects any stream whose leading string differs, which lets an older or
    /// foreign file be ignored.
    /// </summary>
    const string FILE_MARKER = "KeyMapping1";

    public KeyCode launchShip;
    public KeyCode dockShip;

    // keycode for each equipmentID
    public Dictionary<int, KeyCode>  equipmentKeys;

    /// <summary>
    /// Defaults are Alpha6 for launch and Alpha7 for dock, plus one entry per equipment from
    /// EquipmentDB.GetList(true). Dictionary.Add throws if that list repeats an ID.
    /// </summary>
    public KeyMapping() {
        launchShip = KeyCode.Alpha6;
        dockShip = KeyCode.Alpha7;

        equipmentKeys = new Dictionary<int, KeyCode>();
        List<Equipment> equipList = EquipmentDB.GetList(true);
        for (int i = 0; i < equipList.Count; i++) {
            equipmentKeys.Add(equipList[i].id, equipList[i].defaultKey);
        }
    }
    
    /// <summary>
    /// Unknown equipment IDs give KeyCode.None instead of throwing.
    /// </summary>
    public KeyCode GetKey(int equipmentID) {
        KeyCode keyCode;

        if(!equipmentKeys.TryGetValue(equipmentID, out keyCode)) {
            return KeyCode.None;
        }

        return keyCode;
    }
    
    /// <summary>
    /// Adds or overwrites the entry, then saves through GameOptions.SaveDefaultKeys. That method
    /// writes GameOptions.defaultKeys, not necessarily this instance.
    /// </summary>
    public void SetKey(int equipmentID, KeyCode keyCode) {
        if(equipmentKeys.ContainsKey(equipmentID)) {
            equipmentKeys[equipmentID] = keyCode;
        }
        else {
            equipmentKeys.Add(equipmentID, keyCode);
        }

        GameOptions.SaveDefaultKeys();
    }

    /// <summary>
    /// BinaryWriter writes the marker as a length-prefixed string and each KeyCode as its int
    /// value; Read consumes the fields in the same order.
    /// </summary>
    public void Write(BinaryWriter writer) {
        writer.Write(FILE_MARKER);
        writer.Write((int) launchShip);
        writer.Write((int) dockShip);
        writer.Write(equipmentKeys.Count);
        foreach(KeyValuePair<int, KeyCode> pair in equipmentKeys) {
            writer.Write(pair.Key);
            writer.Write((int) pair.Value);
        }
    }

    /// <summary>
    /// Returns null on a marker mismatch. A stream that ends early throws EndOfStreamException,
    /// which LoadDefaultKeysFromFile catches.
    /// </summary>
    public static KeyMapping Read(BinaryReader reader) {
        if(reader.ReadString() != FILE_MARKER) {
            return null;
        }

        KeyMapping keyMapping = new KeyMapping();
        keyMapping.launchShip = (KeyCode) reader.ReadInt32();
        keyMapping.dockShip = (KeyCode) reader.ReadInt32();

        int count = reader.ReadInt32();
        // The constructor has already filled in default keys; IDs in the file override them.
        for(int i = 0; i < count; i++) {
            int equipmentID = reader.ReadInt32();
            // The indexer adds IDs that the defaults lack, so saved keys for equipment no longer
            // in the database are kept.
            keyMapping.equipmentKeys[equipmentID] = (KeyCode) reader.ReadInt32();
        }

        return keyMapping;
    }
}
