/*
 * Shows objToHide, by default the child MinimapIcon, only while the player ship is within its
 * scannerPower range. The distance is checked every 0.1 seconds instead of every frame. The
 * component removes itself outside gameplay, and does nothing if no Player-tagged object existed
 * at Start.
 */
using UnityEngine;

public class HideShowObject : MonoBehaviour {
	public GameObject objToHide;
	private SpaceShip ss;
	private float count = 0.1f;
	private Transform Player;

	private void Start()
	{
		if (GameManager.instance.inGame == false) {
			Destroy(this);
			return;
		}
		if (GameObject.FindGameObjectWithTag("Player")) {
			Player = GameObject.FindGameObjectWithTag("Player").transform;
			ss = Player.GetComponent<SpaceShip>();
		}
		if (objToHide == null && transform.Find("MinimapIcon") != null) {
			objToHide = transform.Find("MinimapIcon").gameObject;
		}
	}

	private void Update()
	{
		count -= Time.deltaTime;
		if (count <= 0) {
			if (Player != null) {
				if (Vector3.Distance(Player.position, transform.position) > ss.stats.scannerPower) {
					HideMinimapIcon();
				} else {
					ShowMinimapIcon();
				}
			}
			count = 0.1f;
		}
	}

	private void HideMinimapIcon()
	{
		if (objToHide) objToHide.SetActive(false);
	}

	private void ShowMinimapIcon()
	{
		if (objToHide) objToHide.SetActive(true);
	}
}
