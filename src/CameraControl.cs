using UnityEngine;

/// <summary>
/// Main camera: looks down on the player's ship from a height that grows with the ship class,
/// shakes on hits, and keeps the space background filling the screen.
/// </summary>
public class CameraControl : MonoBehaviour
{
    public Transform target;
    public Transform background;
    public float baseHeight = 60f;
    public float heightPerClass = 15f;
    public float followSpeed = 8f;
    /// <summary>
    /// Background size for a 16:9 screen; other aspect ratios widen or narrow it.
    /// </summary>
    public Vector3 backgroundBaseScale = new Vector3(160f, 90f, 1f);

    float height;
    float shakeTime;
    float shakeAmount;

    void Awake()
    {
        height = baseHeight + heightPerClass;
        if (background == null)
        {
            background = transform.Find("Background");
        }
    }

    void Start()
    {
        AdjustBackgroundToResolution();
    }

    public void AdjustCamera(int shipClass)
    {
        height = baseHeight + heightPerClass * Mathf.Max(1, shipClass);
    }

    public void AdjustBackgroundToResolution()
    {
        if (background == null) return;

        float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;
        float baseAspect = backgroundBaseScale.x / backgroundBaseScale.y;
        Vector3 scale = backgroundBaseScale;
        if (aspect > baseAspect)
        {
            scale.x = backgroundBaseScale.y * aspect;
        }
        else
        {
            scale.y = backgroundBaseScale.x / aspect;
        }
        background.localScale = scale;
    }

    /// <summary>
    /// Shakes for a moment; bigger amounts shake harder, capped at 2 units.
    /// </summary>
    public void Shake(float amount, float time)
    {
        shakeAmount = Mathf.Max(shakeAmount, Mathf.Min(amount, 2f));
        shakeTime = Mathf.Max(shakeTime, time);
    }

    void LateUpdate()
    {
        if (target == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player == null) return;
            target = player.transform;
        }

        Vector3 wanted = new Vector3(target.position.x, target.position.y + height, target.position.z);
        transform.position = Vector3.Lerp(transform.position, wanted, Mathf.Clamp01(followSpeed * Time.deltaTime));

        if (shakeTime > 0)
        {
            shakeTime -= Time.deltaTime;
            Vector2 r = Random.insideUnitCircle * shakeAmount;
            transform.position += new Vector3(r.x, 0, r.y);
            if (shakeTime <= 0) shakeAmount = 0;
        }
    }
}
