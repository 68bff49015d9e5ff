/*
 * Drives a powered lift: a child named Platform moves between the child nodes under Points. While
 * powered, it rises toward a target node at liftSpeed; otherwise it sinks back toward the previous
 * node at fallSpeed. Power() records state changes, which FixedUpdate turns into a new target and
 * an up or down sound in binary mode, while Update lets keypad keys pick nodes in external mode.
 * During a rise, overlap checks on the platform's box colliders can trigger SaftyStop, which
 * blocks power until the platform is back down and power changes again. AudioSource 0 plays
 * one-shot sounds and AudioSource 1 plays the movement clip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class BasicPlatform : MonoBehaviour {

	/// <summary>
	/// While false, the platform ignores power and sinks; SaftyStop clears it, and FixedUpdate sets
	/// it again once the platform is down and changed is set.
	/// </summary>
	public bool powerControl = true;

	public float liftSpeed = 1f;
	public float fallSpeed = 1.5f;
    [Header("Platform Options")]
    public TriggerMode triggerMode;
    public bool active;
    public bool powered;
    /// <summary>
    /// Set by Power when the powered state flips; binary mode consumes it to pick the target and
    /// the up or down clip.
    /// </summary>
    public bool changed;
    public Vector2 polyScale;
    public Vector2 polyOffset;
    [Header("Position Options")]
    public Transform targetNode;
    public Transform previousNode;
    public LayerMask groundLayer;
    public LayerMask cableLayer;
    [Space]
    [Header("")]
    public Transform connection;
    public Sprite platformOn;
    public Sprite platformOff;
    public Sprite jointOn;
    public Sprite jointOff;
    public Color connectionOn;
    public Color connectionOff;

    [Space]
    public GameObject brokenRampPaticles;

    [Space]
    [Header("Sound")]
    
    private bool playHalt;
    public AudioClip upSound;
    public AudioClip downSound;
    public AudioClip haltSound;
    public AudioClip[] failSounds = new AudioClip[3]; 

	bool initialized;
	public Transform platform;
    public Transform pointParent;
	public List<Transform> points;

	Rigidbody2D rb2d;
	GameObject fx;

	void Start () {

        // The particle object is parented to this transform and placed half a unit nearer on z;
        // SaftyStop shows its sprite, and it is hidden whenever the platform sits at previousNode.
        fx = Instantiate(brokenRampPaticles, transform.position + new Vector3(0, 0, -.5f), transform.rotation,transform);

        // Two calls leave both previousNode and targetNode on node 0, so the platform starts at
        // rest with nothing to rise toward.
        SetNode(0);
	
		SetNode(0);
		Init();

        platform.GetComponent<Rigidbody2D>().MovePosition(targetNode.position);
        previousNode = targetNode;

        pointParent.GetChild(1).Find("Preview").gameObject.SetActive(false);
        ChangeColor(false);
	}

    public void SetNode(int i)
    {
        // The old target becomes the node to fall back to, so losing power returns the platform to
        // where it was before this call.
        previousNode = targetNode;
        targetNode = pointParent.GetChild(i);
    }

    private string nodeIconOff = "MoveTool On";
    private string nodeIconOn = "MoveTool";

	// Key presses are read every frame here, as a physics step does not run on every frame.
	void Update () {
		if (triggerMode == TriggerMode.external && powered) {
			if (Input.GetKeyDown (KeyCode.Keypad2)) {
				SetNode(0);
			} else if (Input.GetKeyDown (KeyCode.Keypad5)) {
				SetNode(1);
			} else if (Input.GetKeyDown (KeyCode.Keypad8)) {
				SetNode(2);
			}
		}
	}

	void FixedUpdate () {

        if (!initialized)
        {
            Init();
        }

        if(!NotDownYet())
        {
            fx.GetComponent<SpriteRenderer>().enabled = false;
        }

        switch (triggerMode)
		{
        case TriggerMode.binary:
            // Powered: the target becomes node 1 and the up clip plays. Unpowered: only the clip
            // changes, and the platform falls toward previousNode because active turns false.
            if (changed && powerControl)
            {
                GetComponents<AudioSource>()[1].Stop();
				if (powered)
                {
                    changed = false;
                    targetNode = pointParent.GetChild(1);
                    GetComponents<AudioSource>()[1].clip = upSound;
                    GetComponents<AudioSource>()[1].Play();
				}
                else
                {
                    changed = false;
                    GetComponents<AudioSource>()[1].clip = downSound;
                    GetComponents<AudioSource>()[1].Play();
                }
			}
			break;

		}
    
        active = powered && powerControl;

        if (active && powered && NotUpYet())
        {
            // Collision checks run only while rising, that is, when the target lies above the
            // previous node.
            if (previousNode.position.y < targetNode.position.y)
            {
                // Expects at least four box colliders on the platform; each result array has one
                // slot, so only the first overlap per query is recorded.
                BoxCollider2D[] col = platform.GetComponents<BoxCollider2D>();
				Collider2D[][] colR = new Collider2D[2][];
				Collider2D[][] col1 = new Collider2D[2][];
				Collider2D[][] colC = new Collider2D[2][];
				
				colR[0] = new Collider2D[1];
				colR[1] = new Collider2D[1];

				col1[0] = new Collider2D[1];
				col1[1] = new Collider2D[1];

				colC[0] = new Collider2D[1];
				colC[1] = new Collider2D[1];

				ContactFilter2D f;
				ContactFilter2D f2;
				f = new ContactFilter2D ();
				f2 = new ContactFilter2D ();

				f.useLayerMask = true;
				f2.useLayerMask = true;

				f.layerMask = groundLayer;
				f2.layerMask = cableLayer;

				col[0].OverlapCollider (f2 , colC[0]);
				col[0].OverlapCollider (f , colR[0]);

				col[2].OverlapCollider (f2 , colC[1]);
				col[2].OverlapCollider (f , colR[1]);

				col [1].OverlapCollider (f , col1 [0]);
				col [3].OverlapCollider (f , col1 [1]);


				// Side 0 pairs collider 0 with collider 1, and side 1 pairs collider 2 with
				// collider 3; a side whose outer collider touches both ground and cable while its
				// partner touches no ground stops the lift.
				for (int i = 0; i <= 1; i++) {					

					if (colR[i][0] != null && col1[i][0] == null && colC[i][0] != null) {

						SaftyStop ();

						break;
					}
				}
			}
        }


        {
            // h is this object's height above the platform, so a platform 2 units above gives h =
            // -2 and a path spanning y from 0.5 to -12 before polyScale and polyOffset apply; the
            // shape is rebuilt every step as the platform moves.
            float h = transform.position.y - platform.position.y;
            Vector2[] points = {
        Vector2.Scale(new Vector2(0.5f  , 6*h) , polyScale) + polyOffset ,
        Vector2.Scale(new Vector2(0.5f , 0.5f) , polyScale) + polyOffset ,
        Vector2.Scale(new Vector2(-0.5f , 0.5f) , polyScale) + polyOffset,
        Vector2.Scale(new Vector2(-0.5f, 6 *h)  , polyScale) + polyOffset
        };

            platform.GetComponent<PolygonCollider2D>().SetPath(0, points);
        }

            

        if (active)
        {

            if (NotUpYet())
            {
                // In FixedUpdate, Time.deltaTime is the fixed step, so the platform covers
                // liftSpeed units per second and MoveTowards never overshoots the node.
                platform.GetComponent<Rigidbody2D>().MovePosition(Vector2.MoveTowards(platform.position, targetNode.position, Time.deltaTime * liftSpeed));
            }
            else if (!NotUpYet())
            {
                Stop(false);
            }
        }
        else if (NotDownYet())
        {
            platform.GetComponent<Rigidbody2D>().MovePosition(Vector2.MoveTowards(platform.position, previousNode.position, Time.deltaTime * fallSpeed));
        }
        else if (!powerControl && changed)
        {
            powerControl = true;
        }
        else if (!NotDownYet())
        {
            // Runs on every resting step; playHalt limits the halt sound to one play.
            Stop(false);
		}
    }

    public void Power(bool power)
    {
        // Passing the same power value again clears changed, so only real transitions reach
        // FixedUpdate.
        changed = powered != power;
        if(changed)
        {
            playHalt = true;
		}
        ChangeColor(power);
	    powered = power;
    }

	void OnValidate () {
        Init();
	}
    
    public void Stop(bool isEmergency)
    {
        // The halt sound is skipped for emergencies or while source 0 is still sounding; the clip
        // on source 1 stops in every case.
        if(!GetComponents<AudioSource>()[0].isPlaying && !isEmergency && playHalt)
        {
            GetComponents<AudioSource>()[0].PlayOneShot(haltSound);
        }
        playHalt = false;
        GetComponents<AudioSource>()[1].Stop();
    }

    public void SaftyStop()
    {
        fx.GetComponent<SpriteRenderer>().enabled = true;

        Stop(true);
        // The int overload of Random.Range excludes the upper bound, so any failSounds entry may
        // be picked; source 1 then restarts with whatever clip it holds.
        GetComponents<AudioSource>()[0].PlayOneShot(failSounds[Random.Range(0, failSounds.Length)]);
        GetComponents<AudioSource>()[1].Play();
        powerControl = false;
        print("BUMB");
	}

	void OnCollisionEnter2D(Collision2D coll)
	{
        // Tints whatever collides with this object red, reading a SpriteRenderer on the other
        // object.
        coll.gameObject.GetComponent<SpriteRenderer>().color = Color.red;
    }

	void Init () {
        initialized = true;
		// Rebuilds references by child name and refills points in child order, so the indexes
		// SetNode uses match the Points hierarchy.
		platform = transform.Find( "Platform" );

        pointParent = transform.Find("Points");
        points.Clear();
        foreach (Transform item in pointParent)
        {
			points.Add(item);
        }
	}

    /// <summary>
    /// Compares only local y, with a 0.001 tolerance; x offsets between platform and node are
    /// ignored.
    /// </summary>
    bool NotUpYet()
    {
        return Mathf.Abs(platform.localPosition.y - targetNode.localPosition.y) > 0.001f;
    }

    bool NotDownYet()
    {
        return Mathf.Abs(platform.localPosition.y - previousNode.localPosition.y) > 0.001f;
    }

	Vector2 Rotate( Vector2 v , float a ){
		a *= Mathf.Deg2Rad;
		return new Vector2( Mathf.Cos( a ) * v.x - Mathf.Sin( a ) * v.y , Mathf.Sin( a ) * v.x + Mathf.Cos( a ) * v.y);
    }

	void OnDrawGizmos () {
		// The icon name marks which node is the current target, and consecutive nodes are joined
		// by lines.
		Gizmos.DrawIcon (points[0].position, points[0] != targetNode ? nodeIconOff : nodeIconOn);
		for (int i = 1; i < points.Count; i++) {
            Gizmos.DrawLine (points[i].position, points[i-1].position);
			Gizmos.DrawIcon (points[i].position, points[i] != targetNode ? nodeIconOff : nodeIconOn);
		}


		// Each node after the first that was moved in the editor is snapped onto its parent's up
		// axis at the same distance, so local (3, 4) becomes (0, 5).
		for ( int i = 1 ; i < points.Count ; i++ ) {
			if (points[i].hasChanged)
			{
				points[i].hasChanged = false;
				points[i].localPosition = Vector2.up * points[i].localPosition.magnitude;
			}
		}
	}


    /// <summary>
    /// isOn picks on or off art for the platform, for both ends of the connection line, and for
    /// each Joints child that has a SpriteRenderer; connection and Joints may be absent.
    /// </summary>
    public void ChangeColor(bool isOn)
    {
        Transform joints = transform.Find("Joints");
        platform.GetComponent<SpriteRenderer>().sprite = !isOn ? platformOff : platformOn;
        if (connection) {
            connection.GetComponent<LineRenderer>().startColor = !isOn ? connectionOff : connectionOn;
            connection.GetComponent<LineRenderer>().endColor = !isOn ? connectionOff : connectionOn;
        }
        if (joints) {
            for (int i = 0; i < joints.childCount; i++) {
                if (joints.GetChild(i).GetComponent<SpriteRenderer>())joints.GetChild(i).GetComponent<SpriteRenderer>().sprite = !isOn ? jointOff : jointOn;
            }
        }
    }

    public enum TriggerMode
    {
        binary,
        external,
    }

}
