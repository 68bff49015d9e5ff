/*
 * Switches the player to climbing and tints the ladder active on PlayerInteraction, and restores
 * walking and the inactive tint on StopPlayerInteraction.
 */
using UnityEngine;

public class LadderScript : MonoBehaviour {

	public Color active;
	public Color inactive;
	// Use this for initialization
	void Start () {
		GetComponent<SpriteRenderer>().color = inactive;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void PlayerInteraction(PlayerState playerState)
	{
		playerState.SetMotionClimb();
		GetComponent<SpriteRenderer>().color = active;
	}

	void StopPlayerInteraction(PlayerState playerState)
	{
		playerState.SetMotionWalk();
		GetComponent<SpriteRenderer>().color = inactive;
	}

	/// <summary>
	/// Shows the inactive tint in the editor whenever the inspector values change.
	/// </summary>
	void OnValidate()
	{
		GetComponent<SpriteRenderer>().color = inactive;
	}
}
