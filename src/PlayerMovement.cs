/*
 * Moves the player in the physics step according to PlayerState's motion: walking on ground by
 * velocity, following a path through MovePosition, or climbing vertically. Each branch first asks
 * PlayerState.SetAnimation for a clip and skips movement for that step if it returns false. The
 * clip index depends on whether PlayerActions is carrying something. Turn mirrors the sprite and
 * the carry and place points that PlayerActions uses, while two ray casts and a distance-joint
 * check decide falling and cable limits.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour {

    private PlayerState playerState;
    private PlayerActions playerActions;

    [Header("Lateral Motion")]
    public float walkSpeed = 1;
    public float climbSpeed = 1;
    /// <summary>
    /// Horizontal multiplier: -1, 1, or 0 after a step without input.
    /// </summary>
    public float direction = 1;

    public float maxFallTime = 0.5f;
    public float fallTime;
    /// <summary>
    /// Length of the downward rays in IsFreeFall.
    /// </summary>
    public float fallThreshold = 0.5f;
    [Header("Falling")]
    public LayerMask ground;



    private Rigidbody2D			rb2d;
	private Transform			carryOffset;
	private Transform			placeOffset;

	/// <summary>
	/// Set from walkSpeed in Start and used for both ground and ladder speed.
	/// </summary>
	private float				currentSpeed;

    [Header("Analysis")]
    public bool showDebugWireFrame;

    [Header("Experimental - probaply broken")]
    public bool alignWithGround;
    public bool slide;
    public float slideSpeed;

    public float pathDistance;
    public float tester;

    /// <summary>
    /// Rotates by an angle in degrees with the standard rotation matrix; (1, 0) rotated by 90 gives
    /// about (0, 1).
    /// </summary>
    Vector3 Rotate2DVector(Vector2 vector, float angle)
    {
        angle *= Mathf.Deg2Rad;

        float x = Mathf.Cos(angle) * vector.x - Mathf.Sin(angle) * vector.y;
        float y = Mathf.Sin(angle) * vector.x + Mathf.Cos(angle) * vector.y;

        return new Vector3(x, y, 0);
    }

    void Start() {
        rb2d = gameObject.GetComponent<Rigidbody2D>();
        currentSpeed = walkSpeed;
        carryOffset = transform.Find("CarryOffset");
        placeOffset = transform.Find("PlaceOffset");
        playerState = GetComponent<PlayerState>();
        playerActions = GetComponent<PlayerActions>();
    }

    void FixedUpdate() {
        // Called here for its debug rays; the result is queried again where it is needed.
        IsFreeFall();

        switch (playerState.motion) {
            case PlayerState.Motion.walk:
                // No input, or a cable that would be overstretched, stops horizontal motion; on a
                // path the player is also snapped back to the path's own position.
                if (Input.GetAxis("Horizontal") == 0 || CableHoldBack()) {
                    if (playerState.path == null) {
                        if (playerState.local == PlayerState.Local.inAir && playerState.path == null && IsFreeFall()) {
                            if (!playerState.SetAnimation(playerActions.pickUp == null ? 6 : 7, 2)) return;
                            rb2d.velocity = new Vector2(0, rb2d.velocity.y);
                        } else {
                            if (!playerState.SetAnimation(playerActions.pickUp == null ? 0 : 1, 2)) return;
                            rb2d.velocity = new Vector2(0, rb2d.velocity.y);
                        }

                    } else {
                        if (!playerState.SetAnimation(playerActions.pickUp == null ? 0 : 1, 2)) return;
                        rb2d.velocity = new Vector2(0, rb2d.velocity.y);
                        rb2d.MovePosition(playerState.path.GetPlayerPos());
                    }

                    // After a stop, an input between -0.1 and 0.1 leaves the multiplier at 0, so
                    // the player does not creep.
                    direction = 0;


                } else if (playerState.path != null) {
                    if (!playerState.SetAnimation(playerActions.pickUp == null ? 5 : 2, 1)) return;

                    if (Input.GetAxis("Horizontal") < -0.1) {
                        if (playerState.direction == 1) Turn(-1);
                        direction = -1f;
                    } else if (Input.GetAxis("Horizontal") > 0.1) {
                        if (playerState.direction == -1) Turn(1);
                        direction = 1f;
                    }

                    // Path progress uses climbSpeed, not walkSpeed, scaled by direction.
                    rb2d.MovePosition(playerState.path.Move(direction * climbSpeed));

                } else {
                    if (playerState.local == PlayerState.Local.onGround) {
                        if (!playerState.SetAnimation(playerActions.pickUp == null ? 2 : 3, 1)) return;

                        if (Input.GetAxis("Horizontal") < -0.1) {
                            if (playerState.direction == 1) Turn(-1);
                            direction = -1f;
                        } else if (Input.GetAxis("Horizontal") > 0.1) {
                            if (playerState.direction == -1) Turn(1);
                            direction = 1f;
                        }

                        rb2d.velocity = new Vector2(direction * currentSpeed, rb2d.velocity.y);
                    } else {
                        // In the air only the animation changes; the current velocity is left to
                        // physics.
                        if (!playerState.SetAnimation(playerActions.pickUp == null ? 6 : 7, 0)) return;
                    }
                }
                break;

            case PlayerState.Motion.climb:
                // Climbing uses a 0.1 dead zone and zero horizontal velocity, so the player stops
                // when the stick is released.
                if (Input.GetAxis("Vertical") < -0.1) {

                    rb2d.velocity = new Vector2(0, -currentSpeed);

                } else if (Input.GetAxis("Vertical") > 0.1) {

                    rb2d.velocity = new Vector2(0, currentSpeed);

                } else {
                    rb2d.velocity = new Vector2(0, 0);
                }
                break;
        }
    }

    /// <summary>
    /// Flips the sprite and mirrors the carry and place points across the player; the carry angle
    /// becomes 180 minus itself, so 30 turns into 150 and back. Callers turn only when the
    /// direction really changes, since a repeated call would flip the offsets back.
    /// </summary>
    void Turn(int dir) {
        if (dir < 0) GetComponent<SpriteRenderer>().flipX = false;
        else if(dir > 0) GetComponent<SpriteRenderer>().flipX = true;
        if (dir != 0) {
            carryOffset.localPosition = new Vector3 (-carryOffset.localPosition.x, carryOffset.localPosition.y, carryOffset.localPosition.z);
            placeOffset.localPosition = new Vector3 (-placeOffset.localPosition.x, placeOffset.localPosition.y, placeOffset.localPosition.z);
            carryOffset.localEulerAngles = new Vector3(carryOffset.localEulerAngles.x, carryOffset.localEulerAngles.y, 180 - carryOffset.localEulerAngles.z);
            playerState.direction = dir;
        }
    }

    /// <summary>
    /// Predicts the next path position from raw input and holds back when it lies farther from the
    /// joint's connected body than the joint length: anchor (0, 0), length 3 and next position (4,
    /// 0) give 4 &gt; 3, so the player stops. Without a path or an enabled DistanceJoint2D the
    /// result is false.
    /// </summary>
    bool CableHoldBack() {
        bool holdBack = false;
        if (playerState.path && GetComponent<DistanceJoint2D>() && GetComponent<DistanceJoint2D>().enabled) {
            var move = Input.GetAxisRaw("Horizontal");
            var nextPos = playerState.path.GetNextPlayerPos(move * climbSpeed);
            Debug.DrawLine(nextPos, nextPos + (Vector2) Vector3.up, Color.red);

            Debug.DrawLine(transform.position, transform.position + (Vector3) Vector2.up, Color.blue);

            Transform anchor = GetComponent<DistanceJoint2D>().connectedBody.gameObject.transform;
            var dist = GetComponent<DistanceJoint2D>().distance;

            if (((Vector2) anchor.position - nextPos).magnitude > dist) {
                holdBack = true;
            }
        }
        return holdBack;
    }

    /// <summary>
    /// Casts two rays down from 0.15 units either side against the ground mask; the result is true
    /// only when both miss, so one foot over an edge still counts as standing.
    /// </summary>
    bool IsFreeFall() {
        Debug.DrawLine(transform.position, transform.position + (Vector3) Vector2.down * fallThreshold, Color.green);

        var left = Physics2D.Raycast(transform.position + new Vector3(-0.15f, 0), Vector2.down, fallThreshold, ground);
        var right = Physics2D.Raycast(transform.position + new Vector3(0.15f, 0), Vector2.down, fallThreshold, ground);
        Debug.DrawLine(transform.position + new Vector3(-0.15f, 0), transform.position + new Vector3(-0.15f, 0) + (Vector3) Vector2.down * fallThreshold, Color.green);
        Debug.DrawLine(transform.position + new Vector3(0.15f, 0), transform.position + new Vector3(0.15f, 0) + (Vector3) Vector2.down * fallThreshold, Color.green);

        return !left && !right;
    }
}
