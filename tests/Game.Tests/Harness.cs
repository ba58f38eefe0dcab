// Test harness: the engine stand-in is static, so tests run one at a time. Each test starts from the
// repository root (the game reads Language/ and Resources/ from the working directory), a reset engine,
// cleared game state and a scene built by the host, as the program starts it.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
    public const float Frame = 1f / 60f;

    // The test assembly's folder (not a shadow copy), walked up to the folder holding README.md.
    public static string RepoRoot()
    {
        DirectoryInfo dir = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "README.md"))) dir = dir.Parent;
        return dir != null ? dir.FullName : Directory.GetCurrentDirectory();
    }

    /// <summary>A fresh engine with the named scene loaded (its first frame run).</summary>
    public static void Start(string scene)
    {
        Directory.SetCurrentDirectory(RepoRoot());
        GameData.StopThreadFunctions();
        Steamworks.SteamAPI.SetLoggedInForTests(false);
        EngineLoop.Reset();
        GameManager.predefinitions = null; // loaded anew, as on a fresh start: no weapon data changed by another test
        // The game's caches of loaded assets start empty too, as in a new process, so that the ship models' catalogue
        // (which sets each model's id on its prefab) and ObjManager hand out the same prefabs.
        const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        ((System.Collections.IDictionary)typeof(ObjManager).GetField("cache", hidden).GetValue(null)).Clear();
        typeof(ShipDB).GetField("models", hidden).SetValue(null, null);
        SteamStats.active = false;
        GameData.data = null;
        PChar.Char = null;
        SceneManager.sceneBuilder = Scenes.Build;
        SceneManager.LoadScene(scene);
        EngineLoop.Step(Frame);
    }

    /// <summary>A new game started from the menu as the player starts it through the widgets (name, the first ship
    /// card the setup accepts, Start), with the engine's random numbers seeded when a seed is given; returns the
    /// player's ship in Scene_1.</summary>
    public static SpaceShip NewGame(int seed = -1)
    {
        Start("Menu");
        if (seed >= 0) Random.InitState(seed); // the engine's random numbers (other sources still vary)
        NewGameSetup().transform.Find("BtnStart").GetComponent<Button>().onClick.Invoke();
        Run(1f);
        Assert.Equal("Scene_1", SceneManager.GetActiveScene().name);
        return GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
    }

    /// <summary>In the Menu scene: the new-game setup opened through its button, the name typed and the first ship
    /// card the setup accepts clicked, as a player sets it up; Start is left to the caller.</summary>
    public static NewGameSetupControl NewGameSetup()
    {
        Run(0.5f);
        MenuControl menu = Object.FindObjectOfType<MenuControl>();
        menu.transform.Find("Panel/BtnNewGame").GetComponent<Button>().onClick.Invoke();
        NewGameSetupControl setup = menu.newGameSetupControl;
        setup.transform.Find("NameInput").GetComponent<InputField>().onEndEdit.Invoke("Tester");
        setup.transform.Find("StartingShip/BtnChoose").GetComponent<Button>().onClick.Invoke();
        foreach (Button card in setup.transform.Find("ShipsPanel/Content").GetComponentsInChildren<Button>())
        {
            card.onClick.Invoke();
            if (setup.newGameSetup.shipID != 0) break;
        }
        return setup;
    }

    /// <summary>A key pressed for one frame (with shift held when asked), then released.</summary>
    public static void Press(KeyCode key, bool shift = false)
    {
        Input.SetKey(KeyCode.LeftShift, shift);
        Input.SetKey(key, true);
        Run(Frame);
        Input.SetKey(key, false);
        Input.SetKey(KeyCode.LeftShift, false);
        Run(Frame);
    }

    /// <summary>Flies the player into the docking range of the sector's station and presses the dock key.</summary>
    public static Station Dock(SpaceShip ship)
    {
        GameObject stGO = GameObject.FindGameObjectWithTag("Station");
        ship.transform.position = stGO.transform.position + new Vector3(0, 0, 30);
        Run(0.2f);
        Press(GameOptions.defaultKeys.dockShip);
        DockingUI dock = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("StationDocking").GetComponent<DockingUI>();
        Assert.True(dock.playerDocked, "docked");
        return dock.station;
    }

    /// <summary>Runs frames for that many seconds, delivering store callbacks each frame as the host does.</summary>
    public static void Run(float seconds)
    {
        for (float t = 0f; t < seconds - 1e-5f; t += Frame)
        {
            EngineLoop.Step(Frame);
            Steamworks.SteamAPI.RunCallbacks();
        }
    }

    /// <summary>Leaves the store logged out and the galaxy threads stopped.</summary>
    public static void End()
    {
        Steamworks.SteamAPI.SetLoggedInForTests(false);
        SteamStats.active = false;
        GameData.StopThreadFunctions();
    }
}
