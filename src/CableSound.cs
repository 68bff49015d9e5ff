using UnityEngine;

/// <summary>
/// Plays a drag clip when this body hits ground fast enough sideways, and drops the AudioSource
/// once ground contact ends.
/// </summary>
public class CableSound : MonoBehaviour {
    public float dragTreshold;
    public float dragVolume;
    public AudioClip dragSound;

    public bool doesCollide = false;

    Rigidbody2D myBody;

	// Use this for initialization
	void Start () {
        myBody = GetComponent<Rigidbody2D>();
	}
	
	// Update is called once per frame
	void Update () {
		// doesCollide is set by OnCollisionStay2D and cleared when the ground contact ends, so the
		// source is removed then, which lets the next hit play again.
		if (!doesCollide)
        {
            Destroy(GetComponent<AudioSource>());
        }
	}

    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject.tag == "Ground")
        {
            if (myBody.velocity.x > dragTreshold)
            {
                // Only one clip at a time: an existing AudioSource means a drag sound is still
                // attached.
                if (gameObject.GetComponent<AudioSource>() == null)
                {
                    AudioSource audioS = gameObject.AddComponent<AudioSource>();
                    audioS.volume = dragVolume;
                    audioS.PlayOneShot(dragSound);
                }
            }

            else if (myBody.velocity.x < -dragTreshold)
            {
                if (gameObject.GetComponent<AudioSource>() == null)
                {
                    AudioSource audioS = gameObject.AddComponent<AudioSource>();
                    audioS.volume = dragVolume;
                    audioS.PlayOneShot(dragSound);
                }
            }
        }
    }

    void OnCollisionStay2D(Collision2D coll)
    {
        // Reset first so contact with any non-ground collider counts as not dragging.
        doesCollide = false;
        if (coll.gameObject.tag == "Ground")
        {
            doesCollide = true;
        }
    }

    void OnCollisionExit2D(Collision2D coll)
    {
        if (coll.gameObject.tag == "Ground")
        {
            doesCollide = false;
        }
    }
}
