using UnityEngine;

/// <summary>
/// Docking range of a station: the trigger child "DockingControl" (tagged "Communication") of a
/// station object. Entering it lets the player dock at the station through DockingUI.
/// </summary>
public class DockingControl : MonoBehaviour
{
    public Station station;
    public DockingUI dockingUI;

    DockingUI GetDockingUI()
    {
        if (dockingUI == null)
        {
            GameObject canvas = GameObject.FindGameObjectWithTag("MainCanvas");
            if (canvas != null && canvas.transform.Find("StationDocking") != null)
            {
                dockingUI = canvas.transform.Find("StationDocking").GetComponent<DockingUI>();
            }
        }
        return dockingUI;
    }

    void OnTriggerEnter(Collider other)
    {
        if (station == null || station.destroyed || !other.CompareTag("Player")) return;
        DockingUI ui = GetDockingUI();
        if (ui != null)
        {
            ui.EnterStationRange(station);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        LeaveStationRange(station);
    }

    public void LeaveStationRange(Station leftStation)
    {
        DockingUI ui = GetDockingUI();
        if (ui != null)
        {
            ui.LeaveStationRange(leftStation);
        }
    }
}
