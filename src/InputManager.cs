/*
 * Reports direction input as true when the matching key went down this frame, or when the stick is
 * past 0.1 in that direction.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {

	public static readonly InputManager inputManager;
	private float stickThreshold = 0.1f;

	void Start () {
		
	}
	
	void Update () {
		
	}

	/// <summary>
	/// A key counts only on its first frame, while a stick counts on every frame it is held.
	/// </summary>
	public bool Left() {
		return Input.GetKeyDown(KeyCode.A) || Input.GetAxis("Horizontal") < -stickThreshold;
	}
	public bool Right() {
		return Input.GetKeyDown(KeyCode.D) || Input.GetAxis("Horizontal") > stickThreshold;
	}
	public bool Up() {
		return Input.GetKeyDown(KeyCode.W) || Input.GetAxis("Vertical") > stickThreshold;
	}
	public bool Down() {
		return Input.GetKeyDown(KeyCode.S) || Input.GetAxis("Vertical") < -stickThreshold;
	}
}
