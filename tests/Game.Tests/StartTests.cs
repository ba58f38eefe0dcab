// J1 (the splash and the store login) and the game scene coming up from a new game.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void SplashShowsAuthFailAfterFiveRefusedChecksAndNeverLoadsTheMenu()
    {
        try
        {
            Harness.Start("Splash");
            SplashControl splash = Object.FindObjectOfType<SplashControl>();
            Harness.Run(5.5f);
            // Total time is 5.5 s, so the fifth check, which would follow the fourth at 5 s, has
            // not yet run; the panel must still be hidden.
            Assert.False(splash.panelAuthFail.activeSelf);   // four checks failed so far (at 2, 3, 4, 5 s)
            // This brings the total to 7 s, enough for the fifth refused check to show the failure
            // panel.
            Harness.Run(1.5f);
            Assert.True(splash.panelAuthFail.activeSelf);
            Assert.StartsWith("Store login failed", splash.panelAuthFail.GetComponentInChildren<Text>().text);
            // Ten more seconds, 17 s in all, shows the refusals never lead to a scene change.
            Harness.Run(10f);
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);
            Assert.Null(Object.FindObjectOfType<MenuControl>());

            // The button's onClick is invoked directly, without any pointer input.
            splash.transform.Find("BtnQuit").GetComponent<Button>().onClick.Invoke();
            Assert.True(Application.quitRequested);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void SplashLoadsTheMenuWhenTheStoreAnswersYes()
    {
        // The finally runs Harness.End even when an assertion throws.
        try
        {
            Harness.Start("Splash");
            // The login flag is set after the scene starts but before any time runs, so every
            // check sees a logged-in store.
            Steamworks.SteamAPI.SetLoggedInForTests(true);
            Harness.Run(4f);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.NotNull(Object.FindObjectOfType<MenuControl>());
            Assert.True(GameObject.Find("MainMenu").transform.Find("Panel").gameObject.activeSelf);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void NewGameFromTheMenuBringsUpScene1WithThePlayerShipInTheStartSector()
    {
        try
        {
            Harness.Start("Menu");
            // The name and the ship picker's first ship card the setup accepts.
            NewGameSetupControl setup = Harness.NewGameSetup();
            int shipID = setup.newGameSetup.shipID;
            // Zero would mean the setup chose no ship, which would make the comparison on the
            // spawned ship meaningless.
            Assert.NotEqual(0, shipID);
            setup.transform.Find("BtnStart").GetComponent<Button>().onClick.Invoke();
            // One second is assumed enough for the scene load and the player spawn.
            Harness.Run(1f);

            Assert.Equal("Scene_1", SceneManager.GetActiveScene().name);
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            SpaceShip ship = player.GetComponent<SpaceShip>();
            Assert.Equal(shipID, ship.shipData.shipModelID);
            Assert.True(ship.currHP > 0, "the ship has hull points");
            TSector sector = GameData.data.GetCurrentSector();
            Assert.Equal(GameData.startSectorX, sector.x);
            Assert.Equal(GameData.startSectorY, sector.y);
            Assert.True(sector.discovered, "the start sector is discovered");
            // Assert.Same demands the very same object, not just an equal one.
            Assert.Same(player, PlayerControl.inst.gameObject);
            Assert.True(GameManager.instance.inGame, "the game manager is in game");

            // The player's panel shows the hull, and the sector's stations are there.
            Text hp = GameObject.FindGameObjectWithTag("PlayerUI").transform.Find("HPText").GetComponent<Text>();
            // Format "0" rounds to whole points, so 87.6 of 100 shows as "88 / 100".
            Assert.Equal(ship.currHP.ToString("0") + " / " + ship.baseHP.ToString("0"), hp.text);
            // Each ID counts once per station object, so duplicate IDs must produce duplicate
            // stations.
            Assert.Equal(sector.stationIDs.Count, GameObject.FindGameObjectsWithTag("Station").Length);
        }
        finally { Harness.End(); }
    }
}
