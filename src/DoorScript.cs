using UnityEngine;

/// <summary>
/// The level's exit: tells the light manager while the player stands in it, and shows itself open
/// when the camera pans to it after every bulb is lit.
/// </summary>
public class DoorScript : MonoBehaviour {

	public string nextScene;
	public Sprite openSprite;

	// Sent every frame of the pan, so it only sets the open sprite.
	public void OpenDoor () {
		GetComponent<SpriteRenderer>().sprite = openSprite;
	}

	void OnTriggerEnter2D (Collider2D coll) {
		if (coll.gameObject.name == "Player") {
			GameObject.Find("GlobalLightManager").GetComponent<LightController>().InDoor = true;
		}
	}

	void OnTriggerExit2D (Collider2D coll) {
		if (coll.gameObject.name == "Player") {
			GameObject.Find("GlobalLightManager").GetComponent<LightController>().InDoor = false;
		}
	}
}
