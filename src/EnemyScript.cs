using UnityEngine;

/// <summary>
/// An enemy of the level; the light's flicker sends it away.
/// </summary>
public class EnemyScript : MonoBehaviour {

	public void GoAway () {
		Destroy(gameObject);
	}
}
