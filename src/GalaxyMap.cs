using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The galaxy map (object tagged "GalaxyMap", with a "Camera" child): one tile per spotted
/// sector at its place in the galaxy, a selected sector as warp target, and the sensor reach of
/// the player's ship revealing sectors around the current one.
/// </summary>
public class GalaxyMap : MonoBehaviour
{
    public static GalaxyMap instance;
    /// <summary>
    /// Set by any thread when sectors changed; the map rebuilds its tiles on its next update.
    /// </summary>
    public static volatile bool refreshMapTiles;

    public GameObject mapPanel;
    public GameObject sectorTilePrefab;
    public Transform tilesGroup;
    /// <summary>
    /// A sector's name label (GalaxyMapLabel) made for each tile, under labelsGroup in the map panel.
    /// </summary>
    public GameObject sectorLabelPrefab;
    public Transform labelsGroup;
    public Text selectedSectorText;
    public Camera mapCamera;
    /// <summary>
    /// Galaxy distance revealed per point of sensor power: a start ship's power of about 1 shows the
    /// sectors within its warp distance (about 8).
    /// </summary>
    public float sensorRangePerPower = 10f;

    public Color discoveredColor = Color.white;
    public Color spottedColor = new Color(0.5f, 0.5f, 0.5f);
    public Color currentColor = new Color(0.3f, 1f, 0.3f);
    public Color selectedColor = new Color(1f, 0.85f, 0.2f);

    /// <summary>
    /// Colour notes the player put on sectors, by sector index.
    /// </summary>
    static readonly Dictionary<int, Color> sectorNotes = new Dictionary<int, Color>();

    readonly Dictionary<int, GameObject> tiles = new Dictionary<int, GameObject>();
    TSector selectedSector;

    public bool IsOpen { get { return mapPanel != null && mapPanel.activeSelf; } }

    void Awake()
    {
        instance = this;
        if (mapCamera == null && transform.Find("Camera") != null)
        {
            mapCamera = transform.Find("Camera").GetComponent<Camera>();
        }
        if (tilesGroup == null)
        {
            tilesGroup = transform.Find("Tiles");
            if (tilesGroup == null) tilesGroup = transform;
        }
        if (mapPanel != null) mapPanel.SetActive(false);
        refreshMapTiles = true;
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    void Update()
    {
        if (refreshMapTiles)
        {
            refreshMapTiles = false;
            RefreshTiles();
        }
    }

    public void Open()
    {
        if (mapPanel != null) mapPanel.SetActive(true);
        ApplyCharacterChanges();
        if (mapCamera != null && GameData.data != null && GameData.data.GetCurrentSector() != null)
        {
            TSector cur = GameData.data.GetCurrentSector();
            mapCamera.transform.position = new Vector3(cur.realX, mapCamera.transform.position.y, cur.realY);
        }
    }

    public void Close()
    {
        if (mapPanel != null) mapPanel.SetActive(false);
    }

    public void SelectSector(TSector sector)
    {
        selectedSector = sector;
        if (selectedSectorText != null)
        {
            selectedSectorText.text = sector == null ? string.Empty :
                GameData.data.GetSectorString(GameData.data.sectors.IndexOf(sector));
        }
        RefreshTileColors();
    }

    public TSector GetSelectedSector()
    {
        return selectedSector;
    }

    /// <summary>
    /// Warps the player to the selected sector (PlayerControl checks cooldown and range).
    /// </summary>
    public void Warp()
    {
        if (selectedSector == null || PlayerControl.inst == null) return;
        if (PlayerControl.inst.WarpTo(selectedSector))
        {
            Close();
        }
    }

    /// <summary>
    /// Sectors within the ship's sensor reach of the current sector become spotted; with skill
    /// 37 the sectors joined to explored ones by jump gates show too.
    /// </summary>
    public void ApplyCharacterChanges()
    {
        if (GameData.data == null || GameData.data.sectors == null) return;
        TSector current = GameData.data.GetCurrentSector();
        if (current == null) return;

        // Discovered when the player arrives (GameManager.StartGame, which gives the discovery gains).
        current.spotted = true;

        float range = 0f;
        if (PlayerControl.inst != null && PlayerControl.inst.GetSpaceShip != null && PlayerControl.inst.GetSpaceShip.stats != null)
        {
            range = PlayerControl.inst.GetSpaceShip.stats.sensorPower * sensorRangePerPower;
        }

        List<TSector> sectors = GameData.data.sectors;
        for (int i = 0; i < sectors.Count; i++)
        {
            if (!sectors[i].spotted && Vector2.Distance(current.realPosV2, sectors[i].realPosV2) <= range)
            {
                sectors[i].spotted = true;
            }
        }

        if (PChar.Char != null && PChar.Char.SK[37] > 0)
        {
            RevealConnectedSectors();
        }
        refreshMapTiles = true;
    }

    public void RevealConnectedSectors()
    {
        if (GameData.data == null || GameData.data.sectors == null) return;

        List<TSector> sectors = GameData.data.sectors;
        for (int i = 0; i < sectors.Count; i++)
        {
            if (!sectors[i].discovered) continue;
            for (int j = 0; j < sectors.Count; j++)
            {
                if (!sectors[j].spotted && sectors[j].GetJumpGateConnection(sectors[i]))
                {
                    sectors[j].spotted = true;
                }
            }
        }
        refreshMapTiles = true;
    }

    /// <summary>
    /// Marks the selected sector with a colour note.
    /// </summary>
    public void SetSectorNoteColor(Color color)
    {
        if (selectedSector == null) return;
        sectorNotes[GameData.data.sectors.IndexOf(selectedSector)] = color;
        RefreshTileColors();
    }

    void RefreshTiles()
    {
        if (GameData.data == null || GameData.data.sectors == null || sectorTilePrefab == null) return;

        List<TSector> sectors = GameData.data.sectors;
        for (int i = 0; i < sectors.Count; i++)
        {
            if (!sectors[i].spotted || tiles.ContainsKey(i)) continue;

            GameObject tile = Instantiate(sectorTilePrefab, tilesGroup);
            tile.SetActive(true);
            tile.transform.position = new Vector3(sectors[i].realX, 0, sectors[i].realY);
            tile.name = sectors[i].name;
            tiles[i] = tile;

            // A click on the tile selects its sector; its label follows the tile on the map.
            TSector sector = sectors[i];
            EventTrigger trigger = tile.GetComponent<EventTrigger>();
            if (trigger != null)
            {
                EventTrigger.Entry click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                click.callback.AddListener(data => SelectSector(sector));
                trigger.triggers.Add(click);
            }
            if (sectorLabelPrefab != null && labelsGroup != null)
            {
                GameObject label = Instantiate(sectorLabelPrefab, labelsGroup);
                label.GetComponent<GalaxyMapLabel>().owner = tile.transform;
                label.GetComponent<Text>().text = sector.name;
            }
        }
        RefreshTileColors();
    }

    void RefreshTileColors()
    {
        if (GameData.data == null) return;
        TSector current = GameData.data.GetCurrentSector();

        foreach (KeyValuePair<int, GameObject> pair in tiles)
        {
            if (pair.Value == null || pair.Key >= GameData.data.sectors.Count) continue;
            TSector sector = GameData.data.sectors[pair.Key];

            Color c = sector.discovered ? discoveredColor : spottedColor;
            Color note;
            if (sectorNotes.TryGetValue(pair.Key, out note)) c = note;
            if (sector == current) c = currentColor;
            if (sector == selectedSector) c = selectedColor;

            Renderer rend = pair.Value.GetComponentInChildren<Renderer>();
            if (rend != null && rend.material != null) rend.material.color = c;
            Image img = pair.Value.GetComponentInChildren<Image>();
            if (img != null) img.color = c;
        }
    }
}
