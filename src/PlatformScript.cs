/*
 * Plays cable sounds on this platform: a landing clip when a cable hits it hard enough, and left
 * or right dragging clips while a touching cable slides sideways. When showCollisionPoints is on,
 * each contact is drawn in the scene view for inspection.
 */
using UnityEngine;

public class PlatformScript : MonoBehaviour
{

    [Header("Platform Collision")]
    public Collision top;
    public Collision right;
    public Collision bottom;
    public Collision left;

    [Header("Analysis")]
    public bool showCollisionFrame;
    public bool showCollisionPoints;
    public float normalLength = 0.1f;

    [Tooltip("The Dragging sound when the Cable is Moved left")]
    public AudioClip leftClip;
    [Tooltip("The Dragging sound when the Cable is Moved right")]
    public AudioClip rightClip;
    [Tooltip("The Dragging sound when the Cable lands")]
    public AudioClip landingClip;
    [Header("Sound")]
    [Tooltip("Magnitude of the Velocity at which the Dragging-Sound starts to play")]
    public float dragSoundTreshold = 0.5f;
    [Tooltip("Magnitude of the Velocity, when the Landing-Sound starts to play")]
    public float landingSoundTreshold = 0.5f;

    AudioSource mySource;

    GameObject Player;
    LightController Lights;

    GameObject cable;

    private Vector3 Rotate3(Vector3 vector, float a)
    {
        a = a * Mathf.Deg2Rad;
        float x = Mathf.Cos(a) * vector.x - Mathf.Sin(a) * vector.y;
        float y = Mathf.Sin(a) * vector.x + Mathf.Cos(a) * vector.y;
        return new Vector3(x, y, 0);
    }

    void Start()
    {
        mySource = GetComponent<AudioSource>();

        Player = GameObject.Find("Player");
        Lights = GameObject.Find("GlobalLightManager").GetComponent<LightController>();
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject.tag == "Cable")
        {
            // Plays landingClip only when the y part of the collision's relative velocity is above
            // landingSoundTreshold, 0.5 by default.
            if (coll.relativeVelocity.y > landingSoundTreshold)
            {
                mySource.PlayOneShot(landingClip);
            }
        }
    }

    void OnCollisionStay2D(Collision2D coll)
    {
        if (showCollisionPoints)
        {
            // Draws a white line from the platform's centre to each contact, and a blue line of
            // length normalLength along the reversed contact normal.
            foreach (var contact in coll.contacts)
            {
                Debug.DrawLine(transform.position, contact.point, Color.white);
                // contact.normal is a Vector2, so the Vector2 overload runs, and 180 degrees flips
                // it: (0, 1) becomes about (0, -1).
                Debug.DrawLine(contact.point, contact.point + Rotate(contact.normal, 180) * normalLength, Color.blue);
            }
        }
        if (coll.gameObject.tag == "Cable")
        {
            cable = coll.gameObject;
            // Only horizontal cable speed counts, and it must be above dragSoundTreshold. The sign
            // then picks the clip: positive plays rightClip, negative plays leftClip.
            if (Mathf.Abs(cable.GetComponent<Rigidbody2D>().velocity.x) > dragSoundTreshold)
            {
                // Skipping while the source is playing keeps drag clips from stacking every
                // physics step.
                if (!mySource.isPlaying)
                {
                    if (cable.GetComponent<Rigidbody2D>().velocity.x > 0)
                        mySource.PlayOneShot(rightClip);
                    else if (cable.GetComponent<Rigidbody2D>().velocity.x < 0)
                        mySource.PlayOneShot(leftClip);
                }
            }

        }
    }
    /// <summary>
    /// Standard rotation by angle degrees about the z axis, so (1, 0) rotated by 90 gives about (0,
    /// 1).
    /// </summary>
    Vector2 Rotate(Vector2 v, float angle)
    {
        angle *= Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(angle) * v.x - Mathf.Sin(angle) * v.y, Mathf.Sin(angle) * v.x + Mathf.Cos(angle) * v.y);
    }
    Vector3 Rotate(Vector3 v, float angle)
    {
        angle *= Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(angle) * v.x - Mathf.Sin(angle) * v.y, Mathf.Sin(angle) * v.x + Mathf.Cos(angle) * v.y);
    }

    /// <summary>
    /// Values for the top, right, bottom and left fields set in the Inspector.
    /// </summary>
    public enum Collision
    {
        none,
        wall,
        ground
    };
}
