/*
 * Moves the camera toward a target each frame and shifts background layers by part of the same
 * step to create parallax. The first and last children of the "Background" object mark the near
 * and far depth limits, and only the layers between them are tinted and moved. PanTo switches to a
 * temporary target until its Timer runs out, then falls back to the player. A full-screen fade
 * sprite's alpha is stepped down by FadeIn every frame and stepped up by FadeOut. When a
 * "Darkness" child exists, Start also builds a quad mesh that covers the camera's far plane.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraControler : MonoBehaviour {

	private bool initalized = false;
	private LightController Lights;
	private Camera Cam;
	private Transform player;
	private Transform darkness;
	private Transform background;
	private Transform limA;
	private Transform limB;
	private PlayerState playerState;
	private Timer timer;

	[Space]
	[Header("Parallaxing Variablen")]
	public List<Transform> backgroundLayers;
	public List<float> parallaxScale;

	public Vector3 cameraOffset = new Vector3(0,0,-16);
	public float animTime = 500;
	public float cameraSpeed = 0.05f;

	public Color darknessCol = new Color(.2f,.2f,.2f,1);
	public bool cameraZoom;
	public float zoomOut;
	public float zoomIn;

	public float fadeSpeed = 0.2f;
	public bool darkFX = false;
		
	public Transform target;
	public bool depthColor;
	public GameObject fade;
	public Color fadeColor;

	/// <summary>
	/// Caches the limit markers and the player; PrepareBackgroundLayers and Update read limA and
	/// limB, so this must run before them.
	/// </summary>
	private void Init()
	{
		if(!GameObject.Find("Background")) return;

		initalized = true;
		background = GameObject.Find("Background").transform;
		limA = background.GetChild(0);
		limB = background.GetChild(background.childCount - 1);
		player = GameObject.Find("Player").transform;
	}

	void OnValidate() {

		Init();
	}

	/// <summary>
	/// Draws the depth axis in the editor and reapplies the depth tint, so tints show without
	/// entering play mode.
	/// </summary>
	void OnDrawGizmos()
	{
		background = GameObject.Find("Background").transform;
		limA = background.GetChild(0);
		limB = background.GetChild(background.childCount - 1);

		Gizmos.color = Color.red;

		Gizmos.DrawLine(limA.position, limB.position);

		PrepareBackgroundLayers();
	}

	private void PrepareBackgroundLayers()
	{
		float backgroundDepthA = limA.position.z;
		float backgroundDepthB = limB.position.z;

		// Starts at 1 and stops one short of the end so the two limit markers are never tinted.
		for(int i = 1; i < background.childCount - 1; i++)
		{
			Transform layer = background.GetChild(i);

			foreach(Transform child in layer)
			{
				// 1 at limA's depth and 0 at limB's, e.g. limA z=0, limB z=10, layer z=2.5 gives
				// 0.75.
				float depthScale = 1 - ((layer.position.z - backgroundDepthA)/(backgroundDepthB-backgroundDepthA));

				// Blends from darknessCol toward white by depthScale: with r=0.2 and depthScale
				// 0.75, r becomes 0.2+0.75*0.8=0.8.
				if(depthColor) child.GetComponent<SpriteRenderer>().color = new Color(darknessCol.r + depthScale*(1-darknessCol.r),
																					  darknessCol.g + depthScale*(1-darknessCol.g),
																					  darknessCol.b + depthScale*(1-darknessCol.b),1
																				     );
			}
		}
	}

	public void PanTo(Transform target, float time) {
		this.target = target;
		// Update clears this timer and returns to the player once Tick reports true.
		timer = new Timer(time);
	}

	public void PanToPlayer() {
		target = player;
	}
	
	// Use this for initialization
	void Start () {
		
		Init();

		// Takes the sprite's authored color as the starting fade value; Update writes it back
		// every frame.
		fadeColor = fade.GetComponent<SpriteRenderer>().color;
		fade.SetActive(true);

		darkness = transform.Find("Darkness");

		if(darkness) {
		darkness.gameObject.SetActive(darkFX);

		Vector3[] frustumCorners = new Vector3[4];
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uv =  new List<Vector2>();
		uv.Add(new Vector2(0,0));
		uv.Add(new Vector2(0,1));
		uv.Add(new Vector2(1,1));
		uv.Add(new Vector2(1,0));
		List<int> tri = new List<int>();
		tri.Add(0);
		tri.Add(1);
		tri.Add(2);
		tri.Add(0);
		tri.Add(2);
		tri.Add(3);

		// The corners lie on the far clip plane; z is dropped below so the quad lies in the
		// object's local plane, and triangles 0-1-2 and 0-2-3 cover it.
		Camera.main.CalculateFrustumCorners(new Rect(0,0,Camera.main.rect.width, Camera.main.rect.height), Camera.main.farClipPlane, Camera.MonoOrStereoscopicEye.Mono, frustumCorners);
		verts.Add(new Vector3(frustumCorners[0].x, frustumCorners[0].y,0));
		verts.Add(new Vector3(frustumCorners[1].x, frustumCorners[1].y,0));
		verts.Add(new Vector3(frustumCorners[2].x, frustumCorners[2].y,0));
		verts.Add(new Vector3(frustumCorners[3].x, frustumCorners[3].y,0));

		Mesh msh = new Mesh();
		msh.name = "Mask";
		msh.SetVertices(verts);
		msh.uv = uv.ToArray();
		msh.triangles = tri.ToArray();
		msh.RecalculateNormals();
		GameObject.Find("Plane").GetComponent<MeshFilter>().mesh = msh;
		}

		Lights = GameObject.Find("GlobalLightManager").GetComponent<LightController>();
		Cam = Camera.main.GetComponent<Camera>();
		background =  GameObject.Find("Background").transform;
		playerState = target.GetComponent<PlayerState>();

		PrepareBackgroundLayers();
		// Snaps to the target at once instead of easing in from the scene origin.
		transform.position = target.position + cameraOffset;

	}
	
	// Update is called once per frame
	void Update () {

		FadeIn();

		if(fade) fade.GetComponent<SpriteRenderer>().color = fadeColor;

		if(timer != null) {
			Vector2 d = target.position-transform.position;
			// Compares only x and y, and sends OpenDoor on every frame the pan target is within 2
			// units.
			if(d.magnitude <= 2) {
				target.SendMessage("OpenDoor");
			}
			if(timer.Tick()) {
				timer = null;
				PanToPlayer();
			}
		}

		// A fixed fraction of the remaining gap per frame, e.g. speed 0.05 with a 10 unit gap
		// moves 0.5 this frame.
		Vector3 diff = cameraSpeed * (target.position+cameraOffset-transform.position);

		for (int i = 1; i < background.childCount -1; i++)
		{
			Transform layer = background.GetChild(i);

			// 0 at limA and 1 at limB; a layer halfway, z=5 between 0 and 10, moves half of the
			// camera's step.
			float lherp = (layer.position.z - limA.position.z) / (limB.position.z - limA.position.z);
			layer.position += new Vector3(diff.x * lherp, diff.y *lherp, 0);
		}

		transform.position = transform.position + diff;
	}

	public void FadeIn() {
		// Steps alpha down by fadeSpeed on each call rather than per second, so 1 reaches 0 in
		// five calls at 0.2.
		if(fadeColor.a>0) fadeColor = new Color(fadeColor.r, fadeColor.g,fadeColor.b, fadeColor.a-fadeSpeed);
	}

	public void FadeOut() {
		if(fadeColor.a < 1) fadeColor = new Color(fadeColor.r, fadeColor.g,fadeColor.b, fadeColor.a+fadeSpeed);
	}
}
