/*
 * Holds the player's shared state (where the player is, how it moves, health, input, current path
 * mesh and door) and drives animation labels, sounds and a spotlight scale from it. Each frame,
 * Update grows the shine, shows the animator's PlayerMotion name and the carried item name in two
 * text meshes, plays sounds for the current animation state, records vertical velocity, and reads
 * input into control. Other scripts change PlayerMotion through SetAnimation, which freezes the
 * player for action states and refuses changes while one is still playing. Physics callbacks
 * update local, collidingDoor and health, and attach the player to path meshes. Start caches
 * components that every later call uses.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerState : MonoBehaviour {
    [Header("Player State")]
    [Tooltip("controls available moves, for a given spacial situation")]
    public Local local = Local.onGround;
    [Tooltip("controls how the player is able to move")]
    public Motion motion = Motion.walk;
    [Tooltip("controls which stair")]
    public StairWay stairWay = StairWay.straight;
    public int direction = 1;
    public GameObject collidingDoor = null;
    public bool inLightArea = false;
    public bool frozen = false;
    public bool cableRadiusLock = false;
    /// <summary>
    /// Raw axis values before the threshold is applied, rewritten on each GetPlayerControl call.
    /// </summary>
    public Vector2 gamePad;
    /// <summary>
    /// Per-axis sign of the thresholded input, so each component is -1, 0 or 1. It is recomputed
    /// every Update and passed to EnterPath when a path trigger is entered.
    /// </summary>
    public Vector2 control = new Vector2(1, 1);
    /// <summary>
    /// Axis magnitudes below these values count as zero. At (0,0) nothing is filtered, because
    /// Abs(x) &lt; 0 is never true.
    /// </summary>
    public Vector2 inputThreshold = new Vector2(0, 0);

    [Header("Player Health")]
    public bool invincible = true;
    public float maxHP = 100;
    public float currentHP;
    public float defaultDamage = 5;

    [Header("Spotlight effect")]
    public Vector3 minShineSize = new Vector3(.1f, .1f, 1);
    public Vector3 maxShineSize = new Vector3(3, 3f, 1);
    public float shineScaleSpeed = 1;
    /// <summary>
    /// Interpolation parameter between minShineSize and maxShineSize. ShineEffectUp raises it and
    /// ShineEffectDown lowers it.
    /// </summary>
    private float scaler = 0;

    // private vars  
    private Rigidbody2D rb2d;
    private PlayerActions playerActions;
    private PlayerMovement playerMovement;
    private Animator animator;
    private TextMesh animText;
    private TextMesh itemText;
    public List<GameObject> pathNodesInReach = new List<GameObject>();

    /// <summary>
    /// Indexed by the animator's PlayerMotion integer to label AnimText. The order must match the
    /// values passed to SetAnimation and the case numbers in SetAudioClip.
    /// </summary>
    private string[] animStates = {
            "Idle",
            "IdleCarry",
            "Walk",
            "WalkCarry",
            "StairsDown",
            "StairsUp",
            "Fall",
            "FallCarry",
            "Pickup",
            "Drop",
            "Plugin",
            "PlugOut",
            "BulbIn",
            "BulbOut",
            "StairsDownCarry",
            "StairsUpCarry"
        };

    /// <summary>
    /// States 8 to 12 (Pickup through BulbIn) freeze the player when requested and resist
    /// interruption in SetAnimation. State 13 is not in this list.
    /// </summary>
    int[] unInteruptableAnim =
    {
        8,9,10,11,12
    };

    // reference to the PathMesh of the path the player is interacting with.
    // this will be null if the player is not inside a path mesh.
    public PathMesh2DScript path;

    // reference to the player's shine effect
    public Transform shine;

    [Space]
    [Tooltip("Container für alle Sounds")]
    public AudioClip[] myClips = new AudioClip[9];
    /// <summary>
    /// One clip is chosen at random for each footstep. Random.Range with ints excludes the upper
    /// bound, so every index from 0 to Length-1 can be picked.
    /// </summary>
    public AudioClip[] StepSounds = new AudioClip[10];
    [Tooltip("Magnitude of the Velocity, when the Landing-Sound starts to play")]
    public float landingSoundTreshold = 0.5f;
    /// <summary>
    /// Set back to false whenever the player leaves a Path trigger.
    /// </summary>
    public bool nodeUsed = false;
    private GameObject text;
    private AudioSource mySource;
    /// <summary>
    /// Last state set through SetAnimation, and it selects the branch in SetAudioClip.
    /// ResetAnimState writes PlayerMotion directly, so this value can differ from the animator
    /// until the next SetAnimation change.
    /// </summary>
    private int animState = 0;
    /// <summary>
    /// Vertical velocity from the last Update, read in OnCollisionEnter2D to judge how hard the
    /// landing was.
    /// </summary>
    private float pVelocityY = 0;
    private string clipName;

    /// <summary>
    /// Accumulates frame time; a footstep plays each time it passes maxStepTime.
    /// </summary>
    private float stepTime = 0.0f;
    private float maxStepTime = 0.5f;

    public enum Local { onGround, inAir, attached }
    public enum Motion { walk, crouch, stay, climb }
    public enum StairWay { straight, up, down }

    //--------------------------------------------------------------
    #region SoundManager

    // Responsible for the Animation Sounds
    public void SetAudioClip()
    {
        // Default volume for the action one-shots; the other states override it below.
        mySource.volume = 0.3f;

        // Walking and stair states (2-5, 14, 15) share the step timer. Idle and fall states (0, 1,
        // 6, 7) mute the source.
        switch (animState)
        {
            case 0:
                mySource.volume = 0.0f;
                break;
            case 1:
                mySource.volume = 0.0f;
                break;
            case 2:
                mySource.volume = 1;
                // Subtracting instead of resetting carries leftover time. Example: at 0.49 plus a
                // 0.02 frame it becomes 0.51; the next frame plays a step and leaves 0.01. The
                // frame that plays a step adds no time.
                if (stepTime <= maxStepTime)
                {
                    stepTime += Time.deltaTime;
                }
                else if (stepTime > maxStepTime)
                {
                    mySource.PlayOneShot(StepSounds[UnityEngine.Random.Range(0, StepSounds.Length)]);
                    stepTime -= maxStepTime;
                }
                break;
            case 3:
                mySource.volume = 1;
                if (stepTime <= maxStepTime)
                {
                    stepTime += Time.deltaTime;
                }
                else if (stepTime > maxStepTime)
                {
                    mySource.PlayOneShot(StepSounds[UnityEngine.Random.Range(0, StepSounds.Length)]);
                    stepTime -= maxStepTime;
                }
                break;
            case 4:
                mySource.volume = 1;
                if (stepTime <= maxStepTime)
                {
                    stepTime += Time.deltaTime;
                }
                else if (stepTime > maxStepTime)
                {
                    mySource.PlayOneShot(StepSounds[UnityEngine.Random.Range(0, StepSounds.Length)]);
                    stepTime -= maxStepTime;
                }
                break;
            case 5:
                mySource.volume = 1;
                if (stepTime <= maxStepTime)
                {
                    stepTime += Time.deltaTime;
                }
                else if (stepTime > maxStepTime)
                {
                    mySource.PlayOneShot(StepSounds[UnityEngine.Random.Range(0, StepSounds.Length)]);
                    stepTime -= maxStepTime;
                }
                break;
            case 6:
                mySource.volume = 0.0f;
                break;
            case 7:
                mySource.volume = 0.0f;
                break;
            case 8:
                // clipName guards against replaying the one-shot every frame while the state
                // lasts; SetAnimation clears it when a new state is set.
                if ("Pickup" != clipName)
                {
                    clipName = "Pickup";
                    mySource.PlayOneShot(myClips[3]);
                }
                break;
            case 9:
                if ("Drop" != clipName)
                {
                    clipName = "Drop";
                    mySource.PlayOneShot(myClips[4]);
                }
                break;
            case 10:
                if ("PlugIn" != clipName)
                {
                    clipName = "PlugIn";
                    mySource.PlayOneShot(myClips[5]);
                }
                break;
            case 11:
                if ("PlugOut" != clipName)
                {
                    clipName = "PlugOut";
                    mySource.PlayOneShot(myClips[6]);
                }
                break;
            case 12:
                if ("BulbIn" != clipName)
                {
                    clipName = "BulbIn";
                    mySource.PlayOneShot(myClips[7]);
                }
                break;
            case 13:
                if ("BulbOut" != clipName)
                {
                    clipName = "BulbOut";
                    mySource.PlayOneShot(myClips[8]);
                }
                break;
            case 14:
                mySource.volume = 1;
                if (stepTime <= maxStepTime)
                {
                    stepTime += Time.deltaTime;
                }
                else if (stepTime > maxStepTime)
                {
                    mySource.PlayOneShot(StepSounds[UnityEngine.Random.Range(0, StepSounds.Length)]);
                    stepTime -= maxStepTime;
                }
                break;

            case 15:
                mySource.volume = 1;
                if (stepTime <= maxStepTime)
                {
                    stepTime += Time.deltaTime;
                }
                else if (stepTime > maxStepTime)
                {
                    mySource.PlayOneShot(StepSounds[UnityEngine.Random.Range(0, StepSounds.Length)]);
                    stepTime -= maxStepTime;
                }
                break;
        }

    }



    #endregion

    // controller interface
    public bool SetAnimation(int inter, int priority)
    {
        // Current PlayerMotion value, compared against the requested state inter.
        int state = animator.GetInteger("PlayerMotion");

        // For each uninterruptible id: if the request is one, the player is frozen; if the current
        // state is one, its progress decides whether the change may go ahead.
        foreach (int i in unInteruptableAnim)
        {
            if (i == inter)
            {
                Freeze(true);
            }
            else if (i == state)
            {
                AnimatorStateInfo asi = animator.GetCurrentAnimatorStateInfo(0);
                var info = animator.GetCurrentAnimatorClipInfo(0);
                // With no clip playing on layer 0, progress can't be measured, so the request is
                // refused.
                if (info.Length == 0)
                    return false;
                // Elapsed seconds in the clip. Example: a 2 s clip at normalizedTime 0.3 gives 0.6
                // s.
                float secs = info[0].clip.length * asi.normalizedTime;

                // Priority 0 always interrupts, priority 1 only after 0.5 s, and any priority once
                // the clip reaches its end (normalizedTime >= 1). When allowed, the player stays
                // frozen only if the new state is also uninterruptible. Example: priority 2 at
                // normalizedTime 0.8 returns false and leaves the state unchanged.
                if (priority == 0 || (priority == 1 && secs > .5) || asi.normalizedTime >= 1)
                    Freeze(System.Array.IndexOf(unInteruptableAnim, inter) >= 0);
                else
                    return false;
            }
        }
        if (state != inter)
        {
            animState = inter;
            // Clearing clipName lets the new action's one-shot play even if the same action played
            // before.
            clipName = null;
            animator.SetInteger("PlayerMotion", inter);
        }
        // Also returns true when inter already equals the current state.
        return true;
    }
    // controller interface
    public void Freeze(bool freeze)
    {
        frozen = freeze;
        if (frozen)
        {
            // Freezing zeroes movement direction and velocity. Unfreezing only clears the flag.
            playerMovement.direction = 0;
            rb2d.velocity = new Vector2(0, 0);
        }
    }

    /// <summary>
    /// Rotates counterclockwise by angle degrees; for example (1,0) at 90 gives about (0,1).
    /// </summary>
    private Vector2 Rotate(Vector2 v, float angle)
    {
        angle *= Mathf.Deg2Rad;
        return new Vector2(
                    Mathf.Cos(angle) * v.x - Mathf.Sin(angle) * v.y,
                    Mathf.Sin(angle) * v.x + Mathf.Cos(angle) * v.y);
    }
    /// <summary>
    /// Returns the angle in degrees between the target-to-player offset and a vector built from
    /// that offset using the target's z rotation and scale.
    /// </summary>
    private float BoxAngle(Transform target, Vector2 contactPoint)
    {
        float angle = 0;
        float degAngle = target.eulerAngles.z;
        Vector2 diffVector = transform.position - target.position;
        Vector2 rotVector =
                    new Vector2(Mathf.Cos(degAngle) * diffVector.x * target.localScale.x -
                                Mathf.Sin(degAngle) * diffVector.y * target.localScale.y,
                                Mathf.Sin(degAngle) * diffVector.x / -target.localScale.x +
                                Mathf.Cos(degAngle) * diffVector.y * target.localScale.y);
        Vector2 normV = rotVector.normalized;

        angle = Vector2.Angle(diffVector, normV);
        return angle;
    }

    // Use this for initialization
    void Start()
    {
        // Shine is optional; when present it starts at its smallest size.
        shine = transform.Find("Shine");
        if (shine)
            shine.localScale = minShineSize;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
        rb2d = gameObject.GetComponent<Rigidbody2D>();
        currentHP = maxHP;
        // These are reset here regardless of inspector values.
        local = Local.onGround;
        motion = Motion.walk;
        playerActions = gameObject.GetComponent<PlayerActions>();
        // AnimText and ItemText children must exist, or GetComponent is called on null and throws.
        animText = transform.Find("AnimText").GetComponent<TextMesh>();
        itemText = transform.Find("ItemText").GetComponent<TextMesh>();
        animator = GetComponent<Animator>();
        mySource = GetComponent<AudioSource>();
        playerMovement = GetComponent<PlayerMovement>();
    }

    // Update is called once per frame
    void Update()
    {
        ShineEffectUp();
        // PlayerMotion must stay within 0 to 15, or the array lookup throws.
        animText.text = animStates[GetComponent<Animator>().GetInteger("PlayerMotion")];
        itemText.text = playerActions.pickUp != null ? playerActions.pickUp.name : string.Empty;
        SetAudioClip();
        // Stored after sounds so the next collision callback sees this frame's velocity.
        pVelocityY = rb2d.velocity.y;
        control = GetPlayerControl();





    }
    public Vector2 GetPlayerControl()
    {
        float inputHorizontal = Input.GetAxis("Horizontal");
        float inputVertical = Input.GetAxis("Vertical");
        gamePad = new Vector2(inputHorizontal, inputVertical);
        // apply threshold to input
        inputHorizontal = Mathf.Abs(inputHorizontal) < inputThreshold.x ? 0 : inputHorizontal;
        inputVertical = Mathf.Abs(inputVertical) < inputThreshold.y ? 0 : inputVertical;

        // Reduces each axis to its sign. Example: (0.3, -0.7) with threshold (0.5, 0.5) gives (0,
        // -1).
        return new Vector2(inputHorizontal != 0 ? inputHorizontal / Mathf.Abs(inputHorizontal) : 0,
                            inputVertical != 0 ? inputVertical / Mathf.Abs(inputVertical) : 0);
    }


    private void OnTriggerEnter2D(Collider2D coll)
    {
        // EnterPath always gets the current path and control, but its result is used only when the
        // player is not already attached to a path.
        if (coll.gameObject.tag == "Path" && coll.gameObject.GetComponent<PathMesh2DScript>() != null)
        {
            PathMesh2DScript pathMesh = coll.gameObject.GetComponent<PathMesh2DScript>().EnterPath(path, control, coll);
            if (path != null) { }
            else if (pathMesh != null)
                AttachToPathMesh(pathMesh);
        }

        // Damage is taken once per Enemy trigger entry, and death is checked only while not
        // invincible.
        if (!invincible)
        {
            if (coll.gameObject.tag == "Enemy")
            {
                // Each trigger entry takes defaultDamage once.
                currentHP -= defaultDamage;
            }
            if (currentHP <= 0)
            {
                Die();
            }

        }
        {
            // Door tracking runs whether or not the player is invincible.
            if (coll.gameObject.tag == "Door")
            {
                collidingDoor = coll.gameObject;

            }
        }
    }

    private void OnTriggerStay2D(Collider2D coll)
    {
    }

    private void OnTriggerExit2D(Collider2D coll)
    {
        // Leaving any Door trigger clears collidingDoor, even if another door is still overlapped.
        if (coll.gameObject.tag == "Door")
        {
            collidingDoor = null;
        }
        if (coll.gameObject.tag == "Path")
        {
            nodeUsed = false;
        }
    }


    private void OnCollisionEnter2D(Collision2D coll)
    {
        // Plays the landing clip when the last recorded vertical speed exceeds the threshold. For
        // example, -3 against 0.5 plays it.
        if (coll.gameObject.tag == "Ground" && Mathf.Abs(pVelocityY) > landingSoundTreshold)
        {
            mySource.PlayOneShot(myClips[2]);
        }
    }

    void OnCollisionStay2D(Collision2D coll)
    {
        if (coll.gameObject.tag == "Ground")
        {
            foreach (ContactPoint2D contact in coll.contacts)
            {
                // A normal with y >= 0.8 counts as floor, which is a surface within about 37
                // degrees of horizontal.
                if (contact.normal.y >= 0.8)
                {
                    local = Local.onGround;
                    break;
                }
            }
        }
    }

    void OnCollisionExit2D(Collision2D coll)
    {
        // Sets inAir even if other ground contacts remain; OnCollisionStay2D puts it back to
        // onGround on the next contact report.
        if (coll.gameObject.tag == "Ground" || coll.gameObject.tag == "Default")
            local = Local.inAir;
    }

    /// <summary>
    /// Turns off gravity, makes the box collider a trigger and moves to the path's currentNodeA.
    /// DetachFromPathMesh undoes this, setting gravity back to exactly 1.
    /// </summary>
    public void AttachToPathMesh(PathMesh2DScript pathMesh)
    {
        path = pathMesh;
        rb2d.gravityScale = 0f;
        GetComponent<BoxCollider2D>().isTrigger = true;
        rb2d.MovePosition(path.GetPosition(path.currentNodeA));
    }
    public void DetachFromPathMesh()
    {
        if (path != null)
        {
            // The path is told to exit before the reference is cleared. Calling this with no path
            // does nothing.
            path.Exit();
            rb2d.gravityScale = 1f;
            GetComponent<BoxCollider2D>().isTrigger = false;
            path = null;
        }
    }

    public void SetMotionClimb()
    {
        // Player-Ground collisions are ignored for the whole layer pair, not just this object.
        // SetMotionWalk turns them back on.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Ground"), true);
        rb2d.bodyType = RigidbodyType2D.Kinematic;
        motion = Motion.climb;
    }
    public void SetMotionWalk()
    {
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Ground"), false);
        rb2d.bodyType = RigidbodyType2D.Dynamic;
        motion = Motion.walk;
    }

    // freeze player, play a death animation
    public void Die()
    {
        // Needs an object named GUI with a GUIManager. Destroying the player object stops all of
        // its scripts.
        GameObject.Find("GUI").GetComponent<GUIManager>().derText.color = Color.red;
        GameObject.Find("GUI").GetComponent<GUIManager>().textString = "YOU DIED";
        Destroy(gameObject);
    }


    public void ShineEffectUp()
    {
        if (!shine) return;
        // Grows only while both x and y are below the maximum. Vector3.Slerp clamps its parameter,
        // so once scaler passes 1 the scale stays at maxShineSize.
        if (shine.localScale.x < maxShineSize.x)
            if (shine.localScale.y < maxShineSize.y)
            {
                shine.localScale = Vector3.Slerp(minShineSize, maxShineSize, scaler);
                if (scaler < 1)
                    scaler += Time.deltaTime * shineScaleSpeed;
            }
    }
    /// <summary>
    /// Returns false while still shrinking. It returns true when there is no shine, the scale is
    /// already at minimum, or scaler has reached 0, so callers can repeat it until it returns true.
    /// </summary>
    public bool ShineEffectDown()
    {
        if (shine == null) return true;
        if (shine.localScale.x > minShineSize.x)
            if (shine.localScale.y > minShineSize.y)
            {
                shine.localScale = Vector3.Slerp(minShineSize, maxShineSize, scaler);
                if (scaler > 0)
                {
                    scaler -= Time.deltaTime * shineScaleSpeed;
                    return false;
                }
                return true;

            }
        return true;
    }


}
