/*
 * Holds a graph of nodes and index-linked paths and moves the player along one path at a time.
 * Each node has a trigger CircleCollider2D at the same index, which EnterPath uses to map a
 * touched collider back to a node and attach to the path matching the stick direction. Move then
 * advances playerPos from currentNodeA toward currentNodeB. At either end, Update detaches the
 * player at an open dead end or hands over to ChoosePath. Editor helpers add paths, link them to
 * selected nodes and keep colliders in step with nodes.
 */
using UnityEngine;
using System.Collections.Generic;

using PathMesh2D;

[System.Serializable]
public class PathMesh2DScript : MonoBehaviour {
	public PathType pathType = new PathType();

	public bool edit;
    public Sprite tile;
	
	public List<PathNode2D> pathNodes = new List<PathNode2D>();
	public List<Path2D> paths = new List<Path2D>();

	/// <summary>
	/// Indices into pathNodes and paths read by AssignPath; the first selected node becomes nodeA.
	/// </summary>
	public List<int> selectedNodes;
	public List<int> selectedPaths;

	/// <summary>
	/// Distance in world units from currentNodeA toward currentNodeB, kept between 0 and
	/// CurrentLength by Move.
	/// </summary>
	public float playerPos = 0f;

	/// <summary>
	/// collScale multiplies node offsets in ScaleColl, which rotates them but, unlike Scale,
	/// ignores localScale.
	/// </summary>
	protected float collScale = 1.0f;
	protected float colliderRadius =  0.02f;

	private HideFlags hideComponents = HideFlags.HideInInspector;

	public Path2D currentPath;
	public PathNode2D currentNodeA;
	public PathNode2D currentNodeB;

	public Vector2 playerOffset;

	public List<Vector2> dirs;

	private PlayerState playerState;

	/// <summary>
	/// Needs a scene object named Player that has a PlayerState component.
	/// </summary>
	void Start() {
		playerState = GameObject.Find("Player").GetComponent<PlayerState>();
	}

	/// <summary>
	/// Lists the paths touching node at either end, in paths order. EnterPath and ChoosePath build
	/// dirs with the same loop and test, so dirs[i] belongs to the i-th path returned here.
	/// </summary>
	List<Path2D> GetConnectedPaths (PathNode2D node) {
		List<Path2D> l = new List<Path2D>();
		foreach (Path2D p in paths) {
			if (node == pathNodes[p.nodeA] || node == pathNodes[p.nodeB]) {
				l.Add(p);
			}
		}
		return l;
	}

	void ResetTempValues () {
		currentNodeA = null;
		currentNodeB = null;
		currentPath = null;

		playerPos = 0;
	}

	/// <summary>
	/// Acts only while this mesh is the player's path and the player rests at an end: exactly 0, or
	/// within 0.001 of the length. At the far end the node roles swap, so the next path starts from
	/// currentNodeB.
	/// </summary>
	void Update () {
		if (currentNodeA != null) {
			if (playerState.path == this) {
				if (playerPos == 0) {
					// A node with a single connected path is a dead end. If CheckExit rejects the
					// input, ChoosePath finds only currentPath there and changes nothing.
					if (GetConnectedPaths(currentNodeA).Count == 1 && CheckExit(playerState.GetPlayerControl(), currentNodeA, currentNodeB)) {
						playerState.DetachFromPathMesh();
					} else {
						ChoosePath(this, playerState.GetPlayerControl(), currentNodeA, currentNodeB);
					}
				} else if (playerPos >= CurrentLength() - 0.001f) {
					if (GetConnectedPaths(currentNodeB).Count == 1 && CheckExit(playerState.GetPlayerControl(), currentNodeB, currentNodeA)) {
						playerState.DetachFromPathMesh();
					} else {
						ChoosePath(this, playerState.GetPlayerControl(), currentNodeB, currentNodeA);
					}
				}
			}
		}
	}

	/// <summary>
	/// Rotates a local offset by the transform's z angle, then multiplies each axis by localScale;
	/// with no rotation and scale (2, 1), (1, 1) becomes (2, 1).
	/// </summary>
	protected Vector3 Scale (Vector3 v) {
		return Vector3.Scale(Quaternion.Euler(0f, 0f, this.transform.eulerAngles.z) * v, transform.localScale);
	}
	protected Vector2 Scale (Vector2 v) {
		return Vector2.Scale(Quaternion.Euler(0f, 0f, this.transform.eulerAngles.z) * v, transform.localScale);
	}

	protected Vector3 ScaleColl (Vector3 v) {
		return Quaternion.Euler(0f, 0f, this.transform.eulerAngles.z) * v * collScale;
	}
	protected Vector2 ScaleColl (Vector2 v) {
		return Quaternion.Euler(0f, 0f, this.transform.eulerAngles.z) * v * collScale;
	}

	public Vector2 GetPlayerPos () {
		return GetPosition(currentNodeA) + playerPos * Direction();
	}
	/// <summary>
	/// Predicts the point one frame ahead at speed, without changing playerPos and without clamping
	/// to the path.
	/// </summary>
	public Vector2 GetNextPlayerPos (float speed) {
		return GetPosition(currentNodeA) + ((playerPos + (speed * Time.deltaTime)) * Direction());
	}
	
	/// <summary>
	/// Links the new path to the selected nodes only when exactly two are selected. It also adds a
	/// child GameObject named after the new count, e.g. "3" for the third path.
	/// </summary>
	public void AddPath () {
		paths.Add(new Path2D());
		AssignPath(paths[paths.Count - 1]);
		
		GameObject newGO = new GameObject((paths.Count).ToString());
		newGO.transform.parent = this.transform;
	}
	
	public void RemovePath (Path2D path) {
		paths.Remove(path);
	}
	
	public Vector2 GetPosition (PathNode2D pn) {
		return ((Vector2) this.transform.position + Scale(pn.position));
	}
	
	public Vector2 GetNodePosition () {
		return ((Vector2) this.transform.position + Scale(currentNodeA.position));
	}

	float CurrentLength () {
		return (this.GetPosition(currentNodeA) - this.GetPosition(currentNodeB)).magnitude;
	}

	public Vector2 PathVector (Path2D p) {
		return Scale(pathNodes[p.nodeA].position) - Scale(pathNodes[p.nodeB].position);
	}

	Vector2 Direction () {
		return (Scale(currentNodeB.position) - Scale(currentNodeA.position)).normalized;
	}

	/// <summary>
	/// Reduces the direction to its per-axis signs, e.g. (0.6, −0.8) becomes (1, −1), the same form
	/// that stick input is compared against.
	/// </summary>
	Vector2 CtrlDirection () {
		Vector2 dir = Scale(currentNodeB.position - currentNodeA.position).normalized;
		dir = new Vector2(
			dir.x != 0 ? dir.x/Mathf.Abs(dir.x) : 0, 
			dir.y != 0 ? dir.y/Mathf.Abs(dir.y) : 0
			);

		return dir;
	}

	/// <summary>
	/// Flips the direction so x is never negative, e.g. (−0.6, 0.8) becomes (0.6, −0.8); a vertical
	/// direction comes back unchanged.
	/// </summary>
	Vector2 WorldDirection () {
		Vector2 dir = Scale(currentNodeB.position - currentNodeA.position).normalized;

		if (dir.x < 0 ) {
			return -dir;
		} else {
			return dir;
		}
	}

	public void Exit () {
		currentPath = null;
		ResetTempValues();
	}

	/// <summary>
	/// Positive velocity moves toward larger world x, because the ratio Direction().x /
	/// WorldDirection().x is 1 for a rightward path and −1 for a leftward one. With currentNodeA
	/// (0,0), currentNodeB (−2,0), playerPos 0.5, velocity 1 and deltaTime 0.1, playerPos drops to
	/// 0.4, moving right. On a vertical path the ratio is 0, so positive velocity moves toward
	/// currentNodeA.
	/// </summary>
	public Vector2 Move (float velocity) {
		Vector2 newPos =  ((Vector2) this.transform.position + Scale(currentNodeA.position)) + (playerPos * Direction());
		Vector2 dir = WorldDirection();

		if ((dir.x != 0 ? Direction().x / WorldDirection().x : 0) > 0) {
			if (playerPos + (velocity * Time.deltaTime) < 0) {
				playerPos = 0;
			} else if (playerPos + (velocity * Time.deltaTime) > CurrentLength()) {
				playerPos = CurrentLength();
			} else {
				playerPos += velocity * Time.deltaTime;
			}
		} else {
			if (playerPos - (velocity * Time.deltaTime) < 0) {
				playerPos = 0;
			} else if (playerPos - (velocity * Time.deltaTime) > CurrentLength()) {
				playerPos = CurrentLength();
			} else {
				playerPos -= velocity * Time.deltaTime;
			}
		}

		newPos =  ((Vector2) this.transform.position + Scale(currentNodeA.position)) + (playerPos * Direction());

		return newPos + playerOffset;

	}

	void OnDrawGizmos () {
		UpdateMesh();
		if (currentNodeA != null) {
			Vector2 pos = GetPosition(currentNodeA);
			Vector2 dir = Direction();
			float len = playerPos;
			Debug.DrawLine(pos, pos + (dir * len), Color.green);
		}
	}

	void OnValidate() {
		UpdateMesh();
	}

	public void UpdateMesh() {
		for (int i = 0; i < paths.Count; i++) {
			Debug.DrawLine(((Vector2) this.transform.position + Scale(pathNodes[paths[i].nodeA].position)), ((Vector2) this.transform.position + Scale(pathNodes[paths[i].nodeB].position)));
		}
	}

	/// <summary>
	/// Adds or removes colliders until their count equals the node count, then gives collider i the
	/// offset of node i. New colliders are appended to the end.
	/// </summary>
	public void UpdateColliders () {
		int diff = GetComponents<CircleCollider2D>().Length - pathNodes.Count;
		if (diff > 0) {
			for (int i = 0; i < diff; i++) {
				// Each pass reads the component array again, one shorter, so the first one past the
				// nodes is removed.
				DestroyImmediate(GetComponents<CircleCollider2D>()[pathNodes.Count]);
			}
		} else if (diff < 0) {
			for (int i = 0; i < Mathf.Abs(diff); i++) {
				CircleCollider2D circ = gameObject.AddComponent<CircleCollider2D>();
				circ.hideFlags = hideComponents;
				circ.radius = colliderRadius;
				circ.isTrigger = true;
			}
		}

		for (int i = 0; i < pathNodes.Count; i++) {
			GetComponents<CircleCollider2D>()[i].offset = ScaleColl(pathNodes[i].position);
			GetComponents<CircleCollider2D>()[i].hideFlags = hideComponents;
		}
	}

	/// <summary>
	/// Destroys every circle collider and adds one trigger per node in node order, restoring the
	/// index pairing that EnterPath reads.
	/// </summary>
	public void ReBuildColliders () {
		foreach (CircleCollider2D circ in GetComponents<CircleCollider2D>()) {
			DestroyImmediate(circ);
		}

		for (int i = 0; i < pathNodes.Count; i++) {
			CircleCollider2D circ = gameObject.AddComponent<CircleCollider2D>();
			circ.radius = colliderRadius;
			circ.isTrigger = true;

			circ.offset = ScaleColl(pathNodes[i].position);
			circ.hideFlags = hideComponents;
		}
	}

	public void UpdateSprites() {}

	/// <summary>
	/// Exit needs input pointing away from otherNode, e.g. left at a node whose only path runs
	/// right; a matching non-zero x alone also counts, and the node must be open.
	/// </summary>
	public bool CheckExit(Vector2 control, PathNode2D node, PathNode2D otherNode) {
		// Sign vector from node toward otherNode, taken from world positions.
		Vector2 dir = GetPosition(otherNode) - GetPosition(node);
		dir = new Vector2(
			dir.x != 0 ? dir.x/Mathf.Abs(dir.x) : 0, 
			dir.y != 0 ? dir.y/Mathf.Abs(dir.y) : 0
			);

		// Comparing only x lets a diagonal stick press still leave along a horizontal axis; a
		// vertical path has no x to match.
		bool inDirection = (control == -dir);
		if (!inDirection && dir.x != 0) {
			inDirection = (control.x == -dir.x);
		}

		// The player must sit exactly at 0 or at the full length; Move clamps to exactly those
		// values.
		return (inDirection && node.open && (this.playerPos == 0 || this.playerPos == this.CurrentLength()));
	}

	/// <summary>
	/// Returns this after attaching the player, otherwise null, and does nothing when pathMesh is
	/// this mesh. The touched collider's index picks the node, and a closed node is refused when
	/// pathMesh is null. Directions here are unscaled local offsets, while CheckExit uses world
	/// positions.
	/// </summary>
	public PathMesh2DScript EnterPath (PathMesh2DScript pathMesh, Vector2 control, Collider2D coll) {
		if (pathMesh != this) {
			List<Vector2> dirs = new List<Vector2>();
			Path2D control_p = null;
			Path2D control2_p = null;
			
			PathNode2D node;
			CircleCollider2D[] collList = GetComponents<CircleCollider2D>();

			int p = -1;
			for (int i = 0; i < pathNodes.Count; i++) {
				if (collList[i] == coll) {
					p = i;
					break;
				}
			}

			if (p == -1) {return null;}

			node = pathNodes[p];

			if (!node.open && pathMesh == null) {return null;}

			
			foreach (Path2D path in paths) {
				if (node == pathNodes[path.nodeA]) {
					dirs.Add(pathNodes[path.nodeB].position - node.position);
					Debug.DrawRay(GetPosition(node), dirs[dirs.Count - 1].normalized * 10f);
				} else if (node == pathNodes[path.nodeB]) {
					dirs.Add(pathNodes[path.nodeA].position - node.position);
					Debug.DrawRay(GetPosition(node), dirs[dirs.Count - 1].normalized * 10f);
				}
			}

			List<Path2D> connPaths = GetConnectedPaths(node);
			
			for (int i = 0; i < connPaths.Count; i++) {
				Vector2 dir = dirs[i];

				dir = new Vector2(
					dir.x != 0 ? dir.x/Mathf.Abs(dir.x) : 0, 
					dir.y != 0 ? dir.y/Mathf.Abs(dir.y) : 0
					);

				// An exact sign match wins; otherwise the last path whose non-zero x sign matches
				// is used as a fallback.
				if (dir == control) {
					control_p = connPaths[i];
				}
				if (dir.x != 0 && dir.x == control.x) {
					control2_p = connPaths[i];
				}
			}

			this.dirs = dirs;
				
			if (control_p == null && control2_p != null) {
				control_p = control2_p;
			}

			// A path is taken only if it differs from currentPath, and not from a closed node that
			// ends currentPath with a single connection. With no current path, the node must be
			// open.
			if (control_p != null && control_p != currentPath) {
				bool closedDeadEnd;
				
				if (currentPath != null) {
					closedDeadEnd = ((node == pathNodes[currentPath.nodeA] || node == pathNodes[currentPath.nodeB]) && node.open == false && dirs.Count == 1);
				} else {
					closedDeadEnd = false;
				}

				if (!closedDeadEnd) {
					if (currentPath != null || node.open) {
						currentPath = control_p;
						
						if (node == pathNodes[control_p.nodeA]) {
							currentNodeA = node;
							currentNodeB = pathNodes[control_p.nodeB];
						} else {
							currentNodeA = node;
							currentNodeB = pathNodes[control_p.nodeA];
						}
						
						playerPos = 0;
						return this;
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Picks the next path for the node the player stands on, like EnterPath, except that an exact
	/// match skips the x test. With paths right (1,0) and up (0,1), input (1,1) takes the right
	/// path by x, and input (0,1) takes the up path.
	/// </summary>
	public PathMesh2DScript ChoosePath (PathMesh2DScript pathMesh, Vector2 control, PathNode2D playerNode, PathNode2D otherNode) {
		List<Vector2> dirs = new List<Vector2>();
		
		Path2D control_p = null;
		Path2D control2_p = null;

		if (!playerNode.open && pathMesh == null) {return null;}

		foreach (Path2D path in paths) {
			if (playerNode == pathNodes[path.nodeA]) {
				dirs.Add(pathNodes[path.nodeB].position - playerNode.position);
			} else if (playerNode == pathNodes[path.nodeB]) {
				dirs.Add(pathNodes[path.nodeA].position - playerNode.position);
			}
		}

		List<Path2D> connPaths = GetConnectedPaths(playerNode);
		
		for (int i = 0; i < connPaths.Count; i++) {
			Vector2 dir = dirs[i];
			dir = new Vector2(
				dir.x != 0 ? dir.x/Mathf.Abs(dir.x) : 0, 
				dir.y != 0 ? dir.y/Mathf.Abs(dir.y) : 0
				);
			if (dir == control) {
				control_p = connPaths[i];
			} else if (dir.x != 0 && dir.x == control.x) {
				control2_p = connPaths[i];
			}
		}

		if (control_p == null && control2_p != null) {
			control_p = control2_p;
		}

		if (control_p != null && control_p != currentPath) {
			bool closedDeadEnd;

			if (currentPath != null) {
				closedDeadEnd = ((playerNode == pathNodes[currentPath.nodeA] || playerNode == pathNodes[currentPath.nodeB]) && playerNode.open == false && dirs.Count == 1);
			} else {
				closedDeadEnd = false;
			}

			if (!closedDeadEnd) {
				if (currentPath != null || playerNode.open) {
					currentPath = control_p;

					if (playerNode == pathNodes[control_p.nodeA]) {
						currentNodeA = playerNode;
						currentNodeB = pathNodes[control_p.nodeB];
					} else {
						currentNodeA = playerNode;
						currentNodeB = pathNodes[control_p.nodeA];
					}

					print(currentNodeA.name + " >>> " + currentNodeB.name);

					playerPos = 0;
					return this;
				}
			}

		}


		return null;
	}
	
	public void AssignPath (Path2D path) {
		if (selectedNodes.Count == 2) {
			path.SetNodes(selectedNodes[0], selectedNodes[1]);
		}
	}
	
	/// <summary>
	/// Relinks the single selected path to the two selected nodes; any other selection counts do
	/// nothing.
	/// </summary>
	public void AssignPath() {
		if (selectedPaths.Count == 1 && selectedNodes.Count == 2) {
			paths[selectedPaths[0]].SetNodes(selectedNodes[0], selectedNodes[1]);
		}
	}
	
}
