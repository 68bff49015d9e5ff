/*
 * Drives one plug of a two-plug cable. Update picks a facing animation state from whether the
 * player is holding the plug; once it is dropped and the cable is nearly taut, the state follows
 * the plug's position relative to the first cable segment. UpdateCollider shifts both colliders to
 * match that state, and LerpHighlight fades a child highlight sprite while the plug is selected.
 * The private helpers re-point hinge joints along the cable's segment chain so either plug can be
 * the chain's root, record sockets on the parent ElectroCable, and tie the grabbing agent to the
 * other plug with a distance joint. Start must run before Update, because it caches the animator,
 * rigidbody, cable, player and highlight that Update relies on.
 */
using UnityEngine;

public class ElectroPlugController : MonoBehaviour {
    public float plugMassLoose = 0.001f;
    /// <summary>
    /// Applied to this plug in Start, and restored on the other plug in Drop when that plug has no
    /// socket.
    /// </summary>
    public float plugMassGeneral = 0.3f;
    /// <summary>
    /// Only sets the length of the upper red debug line drawn in Update.
    /// </summary>
    public float turnVelocity = 0.1f;
    private GameObject socket;
    public float highlightSpeed = 0.01f;
    /// <summary>
    /// Minimum speed a dropped PlugA needs before it turns; PlugB turns without any speed check.
    /// </summary>
    public float turnThreshold = 0.1f;
    /// <summary>
    /// Local highlight position in state 0; state 1 uses the same offset with x negated, and other
    /// states put the highlight at the origin.
    /// </summary>
    public Vector3 highlightOffset;
    private Transform cable;
    private Animator animator;
    private Rigidbody2D rb2d;
    private PlayerActions playerActions;
    private bool selected;
    /// <summary>
    /// Fade progress from 0 to 1, advanced or reversed each frame in LerpHighlight.
    /// </summary>
    private float alphaT;
    private float maxAlpha;
    private float minAlpha;
    private GameObject highlight;
    private SpriteRenderer spriteRenderer;

    // Use this for initialization
    void Start () {      
        // Finds the player by object name; if no object is named "Player", the GetComponent call
        // throws a NullReferenceException.
        playerActions = GameObject.Find("Player").GetComponent<PlayerActions>();
        // The sibling "Cable" holds the segment chain: child 0 is the first segment and child
        // childCount - 1 is the last.
        cable = transform.parent.Find("Cable");
        animator = GetComponent<Animator>();
        rb2d = GetComponent<Rigidbody2D>();
        GetComponent<Rigidbody2D>().mass = plugMassGeneral;

        // The box collider ignores the player's box collider, while the circle collider is set to
        // collide with it, so the player touches the plug only through the circle.
        Physics2D.IgnoreCollision(GetComponent<BoxCollider2D>(), GameObject.Find("Player").GetComponent<BoxCollider2D>(), true);
        Physics2D.IgnoreCollision(GetComponent<CircleCollider2D>(), GameObject.Find("Player").GetComponent<BoxCollider2D>(), false);

        highlight = transform.Find("Highlight").gameObject;
        highlight.SetActive(true);
        // Reads the sprite's authored alpha before the next line overwrites it; swapping these two
        // lines would lose that alpha.
        maxAlpha = highlight.GetComponent<SpriteRenderer>().color.a;
        highlight.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, minAlpha);
        selected = false;
        // Places and tints the highlight at once instead of waiting for the first Update.
        LerpHighlight();
    }

    public void UpdateCollider()
    {
        // States 0 and 1 move both colliders half a unit to +x or -x, and every other state
        // centers them; state 1, for example, gives offset (-0.5, 0).
        int anim = GetAnimState();

        if (anim == 0)
        {
            GetComponent<BoxCollider2D>().offset = new Vector2(0.5f, 0);
            GetComponent<CircleCollider2D>().offset = new Vector2(0.5f, 0);
        }
        else if (anim == 1)
        {
            GetComponent<BoxCollider2D>().offset = new Vector2(-0.5f, 0);
            GetComponent<CircleCollider2D>().offset = new Vector2(-0.5f, 0);
        }
        else
        {
            GetComponent<BoxCollider2D>().offset = new Vector2(0, 0);
            GetComponent<CircleCollider2D>().offset = new Vector2(0, 0);
        }
    }

    public void SetAnimation(int n)
    {
        // Writing only on change keeps UpdateCollider from running every frame while the state
        // holds.
        if (animator.GetInteger("Animation") != n)
        {
            animator.SetInteger("Animation", n);
            UpdateCollider();
        }
    }
    public void SetAnimation(int n, bool hard)
    {
        if (animator.GetInteger("Animation") != n)
        {
            animator.SetInteger("Animation", n);
            UpdateCollider();
        }
        if (hard)
        {
            // Replays the current layer-0 state at normalized time 1, jumping it to the end of its
            // clip.
            animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 1f);
        }
    }

    public void Select(bool s)
    {
        // Read each frame by LerpHighlight to fade the highlight in or out.
        selected = s;
    }
    
    public int GetAnimState()
    {
        return animator.GetInteger("Animation");
    }
    
    // Update is called once per frame
    void Update()
    {
        // Debug lines: the upper one is turnVelocity long, and the lower one shows the current
        // horizontal velocity.
        Debug.DrawLine(transform.position + new Vector3(0, 0.1f, 0), transform.position + new Vector3(turnVelocity, 0.1f, 0), Color.red);
        Debug.DrawLine(transform.position, transform.position + new Vector3(rb2d.velocity.x, 0, 0), Color.red);
        LerpHighlight();
        
        // While the player holds this plug, state 2 becomes 0 and state 3 becomes 1; states 0 and
        // 1 are left as they are, because SetAnimation skips unchanged values.
        if (playerActions.pickUp != null && playerActions.pickUp == gameObject) //Selecting plug
        {
            if(GetAnimState() == 0 || GetAnimState() == 2)
            {
                SetAnimation(0);
            }
            else if(GetAnimState() == 1 || GetAnimState() == 3)
            {                
                SetAnimation(1);
            }
        }
        else if (GetComponent<BoxCollider2D>().enabled == true && GetComponent<BoxCollider2D>().isTrigger == false) //Dropped
        {
            if (gameObject.name == "PlugA")
            {
                
                if (playerActions.pickUp != null && playerActions.pickUp == gameObject)
                {
                    SetAnimation(1);
                }
                else
                {
                    Vector3 dif = transform.position - GetOtherPlug().transform.position;
                    // The plug turns only when the cable is near full stretch: with a joint
                    // distance of 5, the plugs must be more than 4 units apart.
                    if (dif.magnitude > GetComponent<DistanceJoint2D>().distance * 0.8f)
                    {
                        // When the plug's x equals the first segment's x, neither branch runs and
                        // the state stays as it is.
                        if (rb2d.velocity.magnitude >= turnThreshold && transform.position.x > cable.GetChild(0).position.x)
                        {//Turn to right
                            SetAnimation(0);
                        }
                        else if (rb2d.velocity.magnitude >= turnThreshold && transform.position.x < cable.GetChild(0).position.x)
                        {//Turn to left
                            SetAnimation(1);
                        }
                    }
                }
            }
            else if (gameObject.name == "PlugB")
            {
                if (playerActions.pickUp != null && playerActions.pickUp == gameObject)
                {
                    SetAnimation(0);
                }
                else
                {
                    Vector3 dif = transform.position - GetOtherPlug().transform.position;
                    if (dif.magnitude > GetComponent<DistanceJoint2D>().distance * 0.8f)
                    {
                        if (transform.position.x > cable.GetChild(0).position.x)
                        {//Turn to right
                            SetAnimation(0);
                        }
                        else if (transform.position.x < cable.GetChild(0).position.x)
                        {//Turn to left
                            SetAnimation(1);
                        }
                    }
                }
            }


        }
    }
    //------------------------------------------HELPER FUNCTIONS----------------------------------------
    public GameObject GetOtherPlug()
    {
        // Returns the first child of the shared parent, other than this plug, that carries an
        // ElectroPlugController, or null if there is none.
        foreach (Transform child in transform.parent)
        {
            if (child.gameObject != gameObject && child.gameObject.GetComponent<ElectroPlugController>() != null)
            {
                return child.gameObject;
            }
        }
        return null;
    }
    public GameObject GetSocket()
    {
        if (socket != null)
        {
            return socket;
        }
        return null;
    }
    public void SetSocket(GameObject s)
    {
        // Mirrors the socket into the cable's SocketA or SocketB by object name; a plug with any
        // other name stores it only locally.
        if(this.name == "PlugA")
        {
            transform.parent.GetComponent<ElectroCable>().SocketA = s;
        }
        else if (this.name == "PlugB")
        {
            transform.parent.GetComponent<ElectroCable>().SocketB = s;
        }
        socket = s;
    }
    /// <summary>
    /// Null when there is no other plug or when the other plug has no socket.
    /// </summary>
    public GameObject GetOtherSocket()
    {
        GameObject otherPlug = GetOtherPlug();
        if (otherPlug != null)
        {
            return otherPlug.GetComponent<ElectroPlugController>().GetSocket();
        }
        return null;
    }

    private void Grab(Transform agent)
    {        
        // Freezes the plug and turns off every collider, which also makes Update skip its dropped
        // branch.
        GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;                

        foreach (Collider2D c in gameObject.GetComponents<Collider2D>())
        {
            c.enabled = false;
        }

        // Ties the agent's distance joint to the other plug at the cable's length, so the agent
        // can move no farther than that from the far end.
        AttachAgent(agent);
        if (GetOtherSocket() != null)
        {
            if (gameObject.name == "PlugA")
            {
                print("AB > 0B");
            }
            else
            {
                print("AB > A0");
            }
        }
        AttachAgent(agent);
    }
    /// <summary>
    /// Makes this plug the chain's root: the first segment hinges onto this plug, each later
    /// segment onto the one before it, the other plug onto the last segment, and the other plug's
    /// distance joint points back at this plug.
    /// </summary>
    private void FlipJointsToSocketA()
    {
        print("FlipToA");
        GetComponent<DistanceJoint2D>().enabled = false;
        AttachSegment(cable.GetChild(0), GetComponent<Rigidbody2D>());
        GetComponent<HingeJoint2D>().enabled = true;
        GetComponent<DistanceJoint2D>().enabled = true;
        AttachSegment(GetOtherPlug().transform, cable.GetChild(cable.childCount - 1).GetComponent<Rigidbody2D>());
        GetOtherPlug().GetComponent<DistanceJoint2D>().connectedBody = GetComponent<Rigidbody2D>();
        for (int i = 1; i < cable.childCount; i++)
        {
            AttachSegment(cable.GetChild(i), cable.GetChild(i - 1).GetComponent<Rigidbody2D>());
        }
    }
    /// <summary>
    /// Reverses the chain: the other plug hinges onto the first segment, each segment i - 1 onto
    /// segment i, and the last segment onto this plug. This plug's own joints are switched off, and
    /// the other plug's connected anchor x is forced negative.
    /// </summary>
    private void FlipJointsToSocketB()
    {
        print("FlipToB");
        GetOtherPlug().GetComponent<HingeJoint2D>().enabled = true;
        GetOtherPlug().GetComponent<DistanceJoint2D>().enabled = true;
        AttachSegment(GetOtherPlug().transform, cable.GetChild(0).GetComponent<Rigidbody2D>());
        GetOtherPlug().GetComponent<DistanceJoint2D>().connectedBody = GetComponent<Rigidbody2D>();
        GetOtherPlug().GetComponent<HingeJoint2D>().connectedAnchor = new Vector2(-1 * Mathf.Abs(GetOtherPlug().GetComponent<HingeJoint2D>().connectedAnchor.x), 0);
        GetComponent<HingeJoint2D>().enabled = false;
        GetComponent<DistanceJoint2D>().enabled = false;
        AttachSegment(cable.GetChild(cable.childCount - 1), GetComponent<Rigidbody2D>());
        for (int i = 1; i < cable.childCount; i++)
        {
            AttachSegment(cable.GetChild(i - 1), cable.GetChild(i).GetComponent<Rigidbody2D>());

        }
    }
    /// <summary>
    /// Performs the same steps as FlipJointsToSocketA.
    /// </summary>
    private void FlipJointsToA()
    {
        print("FlipToA");
        GetComponent<DistanceJoint2D>().enabled = false;
        AttachSegment(cable.GetChild(0), GetComponent<Rigidbody2D>());
        GetComponent<HingeJoint2D>().enabled = true;
        GetComponent<DistanceJoint2D>().enabled = true;
        AttachSegment(GetOtherPlug().transform, cable.GetChild(cable.childCount - 1).GetComponent<Rigidbody2D>());
        GetOtherPlug().GetComponent<DistanceJoint2D>().connectedBody = GetComponent<Rigidbody2D>();
        for (int i = 1; i < cable.childCount; i++)
        {
            AttachSegment(cable.GetChild(i), cable.GetChild(i - 1).GetComponent<Rigidbody2D>());
        }
    }
    /// <summary>
    /// Performs the same steps as FlipJointsToSocketB; DettachPlug calls it for PlugA.
    /// </summary>
    private void FlipJointsToB()
    {
        print("FlipToB");
        GetOtherPlug().GetComponent<HingeJoint2D>().enabled = true;
        GetOtherPlug().GetComponent<DistanceJoint2D>().enabled = true;
        AttachSegment(GetOtherPlug().transform, cable.GetChild(0).GetComponent<Rigidbody2D>());
        GetOtherPlug().GetComponent<DistanceJoint2D>().connectedBody = GetComponent<Rigidbody2D>();
        GetOtherPlug().GetComponent<HingeJoint2D>().connectedAnchor = new Vector2(-1 * Mathf.Abs(GetOtherPlug().GetComponent<HingeJoint2D>().connectedAnchor.x), 0);
        GetComponent<HingeJoint2D>().enabled = false;
        GetComponent<DistanceJoint2D>().enabled = false;
        AttachSegment(cable.GetChild(cable.childCount - 1), GetComponent<Rigidbody2D>());
        for (int i = 1; i < cable.childCount; i++)
        {
            AttachSegment(cable.GetChild(i-1), cable.GetChild(i).GetComponent<Rigidbody2D>());

        }
    }
    /// <summary>
    /// Negates the x of both anchors and zeroes their y, mirroring which end the joint grips; for
    /// example, an anchor of (0.25, 0.1) becomes (-0.25, 0), and a second call would flip x back.
    /// </summary>
    private void AttachSegment(Transform child, Rigidbody2D parentRigidBody)
    {
        HingeJoint2D joint = child.GetComponent<HingeJoint2D>();
        joint.anchor = new Vector2(-1 * joint.anchor.x, 0);
        joint.connectedAnchor = new Vector2(-1 * joint.connectedAnchor.x, 0);
        joint.connectedBody = parentRigidBody;
    }
    private void AttachPlug(Transform child)
    {
    }
        
    private void AttachAgent(Transform agent)
    {
        DistanceJoint2D joint = agent.GetComponent<DistanceJoint2D>();
        joint.enabled = true;
        joint.connectedBody = GetOtherPlug().GetComponent<Rigidbody2D>();
        // The joint length comes from the parent ElectroCable's length field.
        joint.distance = transform.parent.gameObject.GetComponent<ElectroCable>().length;
    }
    private void Drop(Transform agent)
    {
        // A PlayerState direction of 1 gives state 0, and any other value gives state 1; the hard
        // flag snaps the animation to the end of its clip.
        if (agent.GetComponent<PlayerState>().direction == 1)
        {
            SetAnimation(0, true);
            print(0);
        }
        else
        {
            SetAnimation(1, true);
            print(1);
        }

        {
            // Re-enabling the colliders lets Update's dropped branch run again.
            foreach (Collider2D c in gameObject.GetComponents<Collider2D>())
            {
                c.enabled = true;
            }

            foreach (HingeJoint2D c in gameObject.GetComponents<HingeJoint2D>())
            {
                // Removes only those hinge joints on this plug whose connected body is the agent's
                // rigidbody.
                if(c.connectedBody == agent.GetComponent<Rigidbody2D>())
                { 
                    Destroy(c);
                }
            }

            // The other plug's mass is reset only when it is not in a socket.
            if (GetOtherSocket() == null)
            {
                GetOtherPlug().GetComponent<Rigidbody2D>().mass = plugMassGeneral;
            }
            // Lets the plug move again but keeps its rotation locked.
            GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;                        
            DetachAgent(agent);
        }
    }
    private void DetachAgent(Transform agent)
    {
        // Only disables the joint; its connectedBody stays set until AttachAgent overwrites it.
        agent.GetComponent<DistanceJoint2D>().enabled = false;
    }

    private void DettachPlug(Transform plug)
    {
        if (gameObject.name == "PlugA")
        {
            // Runs only when PlugA's hinge is off. It briefly enables PlugA's joints to hinge the
            // plug onto the first segment, then FlipJointsToB rewires the rest of the chain.
            if(GetComponent<HingeJoint2D>().enabled == false)
            {
                GetComponent<HingeJoint2D>().enabled = true;
                GetComponent<DistanceJoint2D>().enabled = true;
                AttachSegment(transform, cable.GetChild(0).GetComponent<Rigidbody2D>());
                GetComponent<HingeJoint2D>().enabled = false;
                GetComponent<DistanceJoint2D>().enabled = false;
                FlipJointsToB();
            }
        }
        else
        {
            if (GetComponent<HingeJoint2D>().enabled == false)
            {
                // Both joints are switched off and back on before the rebind so the new connection
                // starts from the current positions.
                GetComponent<HingeJoint2D>().enabled = false;
                GetComponent<DistanceJoint2D>().enabled = false;
                GetComponent<HingeJoint2D>().enabled = true;
                GetComponent<DistanceJoint2D>().enabled = true;
                // PlugB hinges onto the last segment, and then FlipJointsToA rebuilds the chain
                // from this plug.
                AttachSegment(transform, cable.GetChild(cable.childCount - 1).GetComponent<Rigidbody2D>());
                FlipJointsToA();
            }
        }
    }
    
    //Highlight Logic
    private void LerpHighlight()
    {
        // Resets world rotation so the highlight stays upright even when the plug rotates.
        highlight.transform.eulerAngles = new Vector3(0, 0, 0);
        int n = animator.GetInteger("Animation");
        if(n == 0 || n == 1)
        {            
            highlight.transform.localPosition = n == 0 ? new Vector3(highlightOffset.x, highlightOffset.y, highlightOffset.z) : new Vector3(-highlightOffset.x, highlightOffset.y, highlightOffset.z);                
        } 
        else
        {               
            highlight.transform.localPosition = new Vector3(0, 0, 0);                           
        }
        if(selected == true)
        {            
            // Each frame moves alphaT by highlightSpeed times deltaTime; at 0.01 a full fade takes
            // about 100 seconds. The clamp applies one frame late, so 0.995 plus a step of 0.01
            // briefly reaches 1.005 before being set to 1.
            if(alphaT < 1)
            {
                alphaT += highlightSpeed * Time.deltaTime;
            } else
            {
                alphaT = 1;
            }
            
        } else if(alphaT > 0)
        {
            alphaT -= highlightSpeed * Time.deltaTime;
        } else
        {
            alphaT = 0;
        }
        // Alpha is interpolated linearly from minAlpha at alphaT 0 to the alpha read in Start at
        // alphaT 1.
        highlight.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, minAlpha + alphaT * (maxAlpha - minAlpha));
    }
}
