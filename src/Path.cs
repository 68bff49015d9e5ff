/*
 * Describes a straight stairway from this object to its first child, which is snapped to one of
 * four diagonals at angle degrees from horizontal and mirrored in a LineRenderer. In the editor,
 * OnDrawGizmos and OnValidate redo the snap, draw guides and can rebuild step objects along the
 * line. At runtime, OnNodeCollision works out which end an agent entered from. AttachAgent then
 * pulls the agent to that end with gravity off and sends it OnStairWay.
 */
using UnityEngine;

public class Path : MonoBehaviour {

	public float angle = 45f;
	public float maxTileWidth = 1f;
	public float minTileWidth = 1f;
	public GameObject stepObject;
	public Transform endPoint;
	public bool updateSteps;
	public Transform target;
	public Vector2 stepDir;
	public float radius = 1f;

	// Use this for initialization
	void Start () {

		// The end point must be child 0; GetDirection and GetLength read its local position.
		endPoint = transform.GetChild (0);

		Vector3[] myLinePositions = new Vector3[2] { transform.position , transform.GetChild(0).position };

		GetComponent<LineRenderer> ().SetPositions (myLinePositions);
	}

	// Update is called once per frame
	void Update () {

	}

	public Vector2 GetDirection () {

		// The direction is in local space; the red debug ray stays for two seconds.
		Vector2 direction = new Vector2 (endPoint.localPosition.normalized.x, endPoint.localPosition.normalized.y);

		Debug.DrawRay (transform.position, direction, Color.red, 2);

		return direction;
	}

	public float GetLength ()
	{
		return endPoint.localPosition.magnitude;
	}

	void OnDrawGizmos () {
		
		Vector2 dirV = endPoint.position - transform.position;


		if (endPoint.hasChanged) {
			endPoint.hasChanged = false;

			// Only diagonals within angle degrees of the dragged direction can win; if none does,
			// (-1, 1), up and to the left, is used. With angle 45 and a drag to (3, 1), the (1, 1)
			// diagonal is 26.6 degrees off, so the end point lands near (2.24, 2.24) and keeps the
			// length of 3.16.
			float smallestAngle = angle;
			int directionX = -1, directionY= 1;
			for ( int j = -1; j <= 1; j += 2) {
				for ( int z = -1; z <= 1; z += 2) {
					Gizmos.color = Color.white;
					Gizmos.DrawLine (transform.position, (Vector2)transform.position + Vector2.Scale (Rotate (Vector2.right , angle) , new Vector2(j , z)) * dirV.magnitude );
					float diagonalAngle = Vector2.Angle (dirV 
						, Vector2.Scale (Rotate (Vector2.right , angle) , new Vector2(j , z)) 
						);
					if (smallestAngle > diagonalAngle) {
						smallestAngle = diagonalAngle;
						directionX = j;
						directionY = z;
					}
				}
			}

			Gizmos.color = Color.blue;
			Gizmos.DrawLine (transform.position, (Vector2)transform.position + Vector2.Scale (Rotate (Vector2.right , angle) , new Vector2(directionX , directionY)) * dirV.magnitude );

			endPoint.localPosition = Vector2.Scale (Rotate (Vector2.right , angle) , new Vector2(directionX , directionY)) * dirV.magnitude;
		}
		
		

		// Draws a quarter circle of the given radius in 12 segments of 7.5 degrees, with x
		// mirrored to the side opposite the end point.
		float cells = 12f;
		float handY = 1 / cells;
		while( handY * 90f <= 90f){

			Vector2 v1 = Vector2.Scale (Rotate (Vector2.right, handY * 90f) , 
				new Vector2(-(endPoint.position.x -transform.position.x) / Mathf.Abs(endPoint.position.x -transform.position.x) , 1)) * radius;
			Vector2 v2 = Vector2.Scale (Rotate (Vector2.right, (handY - 1 / cells) * 90f) , 
				new Vector2(-(endPoint.position.x -transform.position.x) / Mathf.Abs(endPoint.position.x -transform.position.x) , 1)) * radius;

			Gizmos.DrawLine ((Vector2)transform.position + v1 , (Vector2)transform.position + v2);

			handY += 1 / cells;
		}



		Vector3[] myLinePositions = new Vector3[2] { transform.position , transform.GetChild(0).position };

		GetComponent<LineRenderer> ().SetPositions (myLinePositions);
	}

	void OnValidate () {

		Vector2 dirV = endPoint.position - transform.position;

		float smallestAngle = angle;
		int directionX = -1, directionY= 1;

		for ( int j = -1; j <= 1; j += 2) {
			for ( int z = -1; z <= 1; z += 2) {

				float diagonalAngle = Vector2.Angle (dirV
					, Vector2.Scale (Rotate (Vector2.right , angle) , new Vector2(j , z)) 
					);
				if (smallestAngle > diagonalAngle) {
					smallestAngle = diagonalAngle;
					directionX = j;
					directionY = z;
				}
			}
		}
		endPoint.localPosition = Vector3.Scale (Rotate (Vector2.right , angle) , new Vector2(directionX , directionY)) * dirV.magnitude;


		Vector3[] myLinePositions = new Vector3[2] { transform.position , transform.GetChild(0).position };

		GetComponent<LineRenderer> ().SetPositions (myLinePositions);


		// Old steps are found by Unity's default clone name; new ones are placed every
		// minTileWidth from the far end back along the slope. With dirV (3, 3) and width 1, steps
		// sit at (3, 3), (2, 2) and (1, 1), and a negative x offset places none.
		if (updateSteps) {

			dirV = endPoint.position - transform.position;

			float width = dirV.x;
			while( transform.Find ("Step(Clone)") != null){
				DestroyImmediate( transform.Find ("Step(Clone)").gameObject);
			}

			while( width >= minTileWidth){
				
				GameObject step = Instantiate (stepObject, (Vector2)transform.position + new Vector2(width, dirV.y * width / dirV.x), transform.rotation);
				step.transform.localScale *= minTileWidth;
				step.transform.parent = this.transform;
				width -= minTileWidth;
			}
		}
	}

	public void OnNodeCollision (bool isParent , GameObject agent) {

		// Entering at this object, the agent heads toward the end point; otherwise it heads back,
		// and target is the node it will be pulled to.
		if (isParent) {
			stepDir = endPoint.localPosition.normalized;
			target = transform;
		} else {
			stepDir = -endPoint.localPosition.normalized;
			target = endPoint;
		}

		// Attaches only when vertical input has the same sign as the travel direction; with no
		// vertical input the division yields NaN, which never compares equal, so nothing attaches.
		if (stepDir.y/Mathf.Abs(stepDir.y) == Input.GetAxis ("Vertical") / Mathf.Abs(Input.GetAxis ("Vertical"))) {
			AttachAgent (agent);
		}
	}

	public void AttachAgent(GameObject agent) {

		Rigidbody2D agentRb = agent.GetComponent <Rigidbody2D> ();

		// Gravity is zeroed so the agent stays where MovePosition puts it.
		agentRb.gravityScale = 0;
		agentRb.MovePosition (target.position);

		agent.SendMessage ("OnStairWay");

	}

	/// <summary>
	/// Rotates v counter-clockwise by a degrees, so Rotate(right, 45) gives about (0.71, 0.71).
	/// </summary>
	Vector2 Rotate( Vector2 v , float a ){
		a *= Mathf.Deg2Rad;
		return new Vector2( Mathf.Cos( a ) * v.x - Mathf.Sin( a ) * v.y , Mathf.Sin( a ) * v.x + Mathf.Cos( a ) * v.y);
	}
}
