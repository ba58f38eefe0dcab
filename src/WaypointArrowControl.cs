/*
 * Screen pointer toward a waypoint. Setup picks one of six child icons by type, tints it, and
 * rotates the control toward the target along the x-z direction from the player. Every 0.05
 * seconds Update re-aims the icon, scales it with distance and, for blinking types, pulses its
 * alpha. The icon shows only beyond the ship's scanner power and, except for type 0, within the
 * loot scanner range. The control deactivates itself once its waypoint is gone.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaypointArrowControl : MonoBehaviour
{
    public float blinkSpeed = 0.1f;
    [Tooltip("0 == Arrow, 1 == Item, 2 == Crystal, 3 == Relic, 4 == Ship, 5 == Escape Pod")]
    private int type;
    public bool blink
    {
        // Types 1, 2 and 5 keep a steady alpha; every other type pulses.
        get { return type != 1 && type != 2 && type != 5; }
    }
    private Transform player;
    private SpaceShip ss;
    private Transform waypoint;
    private GameObject pointerObj;
    private float count;
    private float alphaInc = 0.05f;
    private Color color;
    private Image arrowImage;

    void Config() {
        player = GameObject.FindGameObjectWithTag("Player").transform;
        ss = player.GetComponent<SpaceShip>();
    }

    public void Setup(Transform newWaypoint, Color newColor, int type)
    {
        if (player == null) { Config(); }
        HideObjects();
        // The child order must match the type numbers 0 to 5, since HideObjects assumes exactly
        // six children.
        pointerObj = transform.GetChild(type).gameObject;
        arrowImage = pointerObj.GetComponent<Image>();
        pointerObj.SetActive(false);
        this.type = type;
        waypoint = newWaypoint;
        // Alpha is forced to 1 whatever colour is passed in.
        color = newColor; color.a = 1;
        arrowImage.color = color;
        count = 0.05f;
        Vector3 dir = waypoint.position - player.position;
        SetPosition(dir);
    }

    void HideObjects()
    {
        transform.GetChild(0).gameObject.SetActive(false);
        transform.GetChild(1).gameObject.SetActive(false);
        transform.GetChild(2).gameObject.SetActive(false);
        transform.GetChild(3).gameObject.SetActive(false);
        transform.GetChild(4).gameObject.SetActive(false);
        transform.GetChild(5).gameObject.SetActive(false);
    }

    void SetPosition(Vector3 dir)
    {
        // Atan2 of x over z gives the heading on the ground plane, negated for UI rotation; a
        // target straight along +x gives 90, so the angle is -90.
        float angle = -Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle);
    }

    void Update()
    {
        if(waypoint == null) { gameObject.SetActive(false); }
        count -= Time.deltaTime;
       
        if (count <= 0 && player != null && waypoint != null)
        {
            Vector3 dir = waypoint.position - player.position;
            float mag = dir.magnitude;
            if (mag > ss.stats.scannerPower) {
                // Type 4 passes true to the loot range query; type 0 shows at any distance beyond
                // the scanner.
                if (type == 0 || mag < PChar.LootScannerRange(type == 4))
                {                    
                    SetPosition(dir);

                    if (blink)
                    {                        
                        color.a += alphaInc;

                        // Alpha rises by blinkSpeed until it passes 1.1, then falls until below
                        // 0.5, bouncing. It starts at alphaInc 0.05 until the first bounce.
                        if (color.a > 1.1f) { alphaInc = -blinkSpeed; }
                        if (color.a < 0.5f) { alphaInc = blinkSpeed; }
                        arrowImage.color = color;
                    }
                    // Scale runs from 1.5 at distance 0 to 0.6 at 1000 or more, because Lerp
                    // clamps. At 500 it is 1.05.
                    float arrowScale = Mathf.Lerp(0.6f, 1.5f, ((1000-mag) / 1000));
                    pointerObj.transform.localScale = new Vector3(arrowScale, arrowScale, 1);
                    pointerObj.SetActive(true);
                }
                else { pointerObj.SetActive(false); }
            }
            else { pointerObj.SetActive(false); }
            count = 0.05f;
        }
    }
}
