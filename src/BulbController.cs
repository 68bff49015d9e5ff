/*
 * Drives a selectable light bulb. Start caches its sprite renderer, its Shine and Highlight
 * children and the highlight's authored alpha, hides the highlight and switches the bulb off. Each
 * frame the highlight fades toward full or zero depending on selected. While the bulb is on and
 * allowRaycast is set, Light casts a ring of debug rays. TurnOn and TurnOff swap the sprite,
 * toggle Shine and tint an object named "Dino head" black or white when it exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulbController : MonoBehaviour
{
	[Header("Art Assets")]
	public Sprite bulbOn;
	public Sprite bulbOff;


	[Header("Raycast")]
	public bool allowRaycast;
	public LayerMask layerMask;

	public bool isOn = false;

	private GameObject socket;
	private GameObject lightFX;

	public float highlightSpeed = 0.01f;

	public bool selected = false;

	public Vector3 highlightOffset = new Vector3(0f, 0f, 0f);

	public int rays = 128;
	public float rayLength = 1f;
	public float rayVisibility = 0.075f;
	public float sampleUnit = 1f;

	float alphaT = 0f;
	float maxAlpha;
	float minAlpha = 0f;

	GameObject highlight;

	SpriteRenderer bulb;
	Transform shine;

	void Start()
	{
		// When any circle colliders exist, at least three are expected: the first keeps colliding
		// with the Player's box collider, and the second and third ignore it.
		if (GetComponents<CircleCollider2D>().Length > 0) {
			Physics2D.IgnoreCollision(GetComponents<CircleCollider2D>()[0], GameObject.Find("Player").GetComponent<BoxCollider2D>(), false);
			Physics2D.IgnoreCollision(GetComponents<CircleCollider2D>()[1], GameObject.Find("Player").GetComponent<BoxCollider2D>());
			Physics2D.IgnoreCollision(GetComponents<CircleCollider2D>()[2], GameObject.Find("Player").GetComponent<BoxCollider2D>());
		}

		bulb = gameObject.GetComponent<SpriteRenderer>();
		shine = transform.Find("Shine");
		shine.gameObject.SetActive(false);

		highlight = transform.Find("Highlight").gameObject;
		highlight.SetActive(true);
		// The fade ceiling is read before the colour is overwritten with minAlpha; swapping these
		// two lines would make the ceiling zero.
		maxAlpha = highlight.GetComponent<SpriteRenderer>().color.a;
		highlight.GetComponent<SpriteRenderer>().color = new Color(1f,1f,1f,minAlpha);

		selected = false;

		LerpHighlight();

		TurnOff();
	}

	void Update()
	{
		LerpHighlight();


		if (isOn && allowRaycast)
			Light(rays);

	}
	public GameObject GetSocket()
	{
		if (socket != null)
		{
			return socket;
		}
		else
			return null;
	}
	public void SetSocket(GameObject s)
	{
		socket = s;
	}

	public void TurnOn()
	{
		shine.gameObject.SetActive(true);

		isOn = true;
		bulb.GetComponent<SpriteRenderer>().sprite = bulbOn;

		if (GameObject.Find("Dino head")) {
			GameObject.Find("Dino head").GetComponent<SpriteRenderer>().color = Color.black;
		}

		
	}

	public void TurnOff()
	{
		shine.gameObject.SetActive(false);

		isOn = false;
		bulb.GetComponent<SpriteRenderer>().sprite = bulbOff;

		if (GameObject.Find("Dino head")) {
			GameObject.Find("Dino head").GetComponent<SpriteRenderer>().color = Color.white;
		}


	}

	/// <summary>
	/// Casts rays evenly over a full turn at angle 2π·i/rays for i from 1 to rays, so with rays = 4
	/// they point at 90°, 180°, 270° and 360°. outLine slot 0 holds the world origin, the other
	/// rays − 1 slots take spaced hit points, and unfilled slots stay at the origin. rays must be
	/// at least 1.
	/// </summary>
	private void Light(int rays)
	{

		Vector3[] outLine = new Vector3 [rays];
		outLine[0] = new Vector3(0, 0, 0);
		int place = 1;

		List<RaycastHit2D> hits = new List<RaycastHit2D>();
		

		for (int i = 1; i <= rays; i++)
		{
			float ang = 2 * Mathf.PI * ((float) i/rays);

			Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));

			RaycastHit2D hit = Physics2D.Raycast(transform.position, dir, rayLength, layerMask);

			if (hit)
			{
				Debug.DrawLine(transform.position, hit.point, new Color (1,1,0,rayVisibility));

			}else 
			{
				Debug.DrawLine(transform.position, (Vector2) transform.position + (rayLength * dir), new Color(1,1,0,rayVisibility));
			}

			// A hit is sampled when it lies at least sampleUnit from the point added last; a missed
			// ray has no point.
			if (hit && place < outLine.Length && (outLine.Length == 0 || ((Vector2) outLine[place - 1] - hit.point).magnitude >= sampleUnit))
			{
				outLine[place] = hit.point;
				place++;
			}

			hits.Add(hit);

		}

		int count = 0;
		foreach (Vector3 d in outLine)
		{
			count++;
			// Each slot gets an X marker whose alpha is count/length, so later samples draw
			// brighter.
			Debug.DrawLine(d + new Vector3(0.1f,0.1f,0), d + new Vector3(-0.1f,-0.1f,0), new Color(1,1,1,((float) count/outLine.Length)));
			Debug.DrawLine(d + new Vector3(-0.1f,0.1f,0), d + new Vector3(0.1f,-0.1f,0), new Color(1,1,1,((float) count/outLine.Length)));
		}


	}

	public void Select(bool s)
	{
		selected = s;

		
	}
	/// <summary>
	/// alphaT moves by highlightSpeed per second, so at the default 0.01 a full fade takes 100
	/// seconds. The alpha then maps alphaT linearly from minAlpha to maxAlpha.
	/// </summary>
	private void LerpHighlight() 
	{
		// Zeroing the world rotation each frame keeps the highlight upright whatever the bulb's
		// rotation.
		highlight.transform.eulerAngles = new Vector3(0,0,0);

		if (selected) {
			if (alphaT < 1)
				alphaT += highlightSpeed * Time.deltaTime;
			else 
				alphaT = 1;

		} else {
			if (alphaT > 0)
				alphaT -= highlightSpeed * Time.deltaTime;
			else 
				alphaT = 0;
		}

		highlight.GetComponent<SpriteRenderer>().color = new Color(1,1,1, minAlpha + (alphaT * (maxAlpha - minAlpha)));
	}

}
