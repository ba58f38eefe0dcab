/*
 * Runs the splash scene. It touches each database once, fades the interface in, and after two
 * seconds polls SteamStats.active once a second until it is true, then loads the Menu scene. Each
 * failed poll retries SteamAPI.Init, and from the fifth failure on the authentication-failure
 * panel stays visible.
 */
using Steamworks;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashControl : MonoBehaviour
{
    public GameObject panelAuthFail;
    public GameObject steamManager;

    private int timesFailed;

    void Start()
    {
        panelAuthFail.SetActive(false); timesFailed = 0;                

        StartCoroutine(InitializeSystems());

        if (SteamAPI.Init()) { SteamStats.Initialize(); }
    }

    IEnumerator InitializeSystems()
    {
        EquipmentDB.GetEquipment(999);
        ItemDB.GetItem(999);
        ShipDB.GetModel(999);
        QuestDB.GetQuestRef(0);

        yield return null;

        InterfaceFade.inst.FadeIn(0.4f);

        // Invoke finds methods by name, so renaming VerifyPlayer or LoadMenu silently breaks these
        // delayed calls.
        Invoke("VerifyPlayer", 2f);
    }

    void VerifyPlayer()
    {
        if (SteamStats.active)
        {
            Invoke("LoadMenu", 0.1f); panelAuthFail.SetActive(false);
        }
        else
        {
            timesFailed++;
            if (timesFailed >= 5) { panelAuthFail.SetActive(true); }
            else { panelAuthFail.SetActive(false); }
            if (SteamAPI.Init()) { SteamStats.Initialize(); }
            Invoke("VerifyPlayer", 1);
        }
    }

    private void LoadMenu()
    {
        SceneManager.LoadScene("Menu");
    }

    public void Quit()
    {
        Application.Quit();
    }

}
