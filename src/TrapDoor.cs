/*
 * Slides a platform from its start toward start plus movePoint while powered, and back when not.
 * movedAmount rises or falls at moveSpeed per second between 0 and 1.
 */
using UnityEngine;

public class TrapDoor : MonoBehaviour {

	bool powered;
	Vector2 startPos;
	Vector2 endPos;

	public Vector2 movePoint = new Vector2(0.5f, 0f);
	public float moveSpeed = 0.5f;

	float movedAmount = 0;

	// Use this for initialization
	void Start () {
		GetComponent<BasicPlatform>().ChangeColor(false);
		startPos = transform.position;
		endPos = startPos + movePoint;
	}
	
	// Update is called once per frame
	void Update () {
		if (powered) {
			if (movedAmount < 1) {
				movedAmount += Time.deltaTime * moveSpeed;
			} else {
				movedAmount = 1;
			}

			// movedAmount is the distance MoveTowards may cover in world units. With movePoint
			// (0.5, 0) the door reaches the end at 0.5. Once movedAmount is at 1, at moveSpeed 0.5
			// the door waits a second before moving back.
			GetComponent<Transform>().position = Vector2.MoveTowards(startPos, endPos, movedAmount);
		}
		else if (!powered) {
			if (movedAmount > 0) {
				movedAmount = Mathf.Max(movedAmount - Time.deltaTime * moveSpeed, 0);
			} else {
				movedAmount = 0;
			}

			GetComponent<Transform>().position = Vector2.MoveTowards(startPos, endPos, movedAmount);
		}
	}

	public void Power (bool power) {
		powered = power;
	}
}
