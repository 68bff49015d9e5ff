/*
 * Handles a socket that takes one end of a cable plug and links itself to the socket at the
 * cable's other end. G_OUT and S_OUT sockets act as outputs, and S_IN and O_IN act as inputs. An
 * insertion is accepted only when one end is an output and the other an input, which sets the
 * energySource/energyReciever pair. Otherwise the sparks are flagged incorrect and the game
 * manager gets BadCable. Power spreads along energyReciever by SendMessage, and PullOut undoes the
 * link and hands the plug back to the player. The highlight fades in and out following the
 * selected flag.
 */
using UnityEngine;

public class ElectroSocketScript : MonoBehaviour {
	
	public SocketMode socketMode;

	public enum SocketMode {
		G_OUT,
		S_OUT,
		S_IN,
		O_IN
	}

	public GameObject energySource;
	public GameObject energyReciever;
	public GameObject plugInside;
	public Vector2 plugOffset;
	public float highlightSpeed = 7f;
	public bool selected = false;
	public float minAlpha;
	public float maxAlpha;
	private float alphaT;

	private GameObject gameManager;
	private GameObject highlight;
	private PlayerActions playerActions;
	private LightController Lights;
	private PolygonCollider2D lightArea;
	private Transform dynEnv;

	public bool power = false;

	//* visuals
	public Transform connection;

	[Header("Visuals")]
	public GameObject sparks;
	private GameObject fx;

	public Color connectionOn;
	public Color connectionOff;
	

	void Start() {
		// Only S_OUT sockets start with their connection line in the off color.
		if(socketMode == SocketMode.S_OUT) ChangeColor(false);
			
		// A preset receiver on an S_IN socket points back to it, so power sent into this socket is
		// passed on.
		if(socketMode == SocketMode.S_IN && energyReciever) {
			energyReciever.GetComponent<ElectroSocketScript>().energySource = gameObject;
		}

		// Sparks are placed half a unit toward the camera, as a child of the socket.
		fx = Instantiate(sparks, transform.position + new Vector3(0f,0f,-.5f), transform.rotation, transform);

		gameManager = GameObject.Find("Game Manager");
		playerActions = GameObject.Find("Player").GetComponent<PlayerActions>();
		Lights = GameObject.Find("GlobalLightManager").GetComponent<LightController>();

		// Must come after fx, gameManager, playerActions and Lights are set, because PlugIn uses
		// all four.
		if(plugInside != null) {
			PlugIn(plugInside);
		}

		highlight = transform.Find("Highlight").gameObject;

		// The highlight sprite's authored alpha becomes the upper bound, and the fade then starts
		// from minAlpha.
		maxAlpha = highlight.GetComponent<SpriteRenderer>().color.a;
		highlight.GetComponent<SpriteRenderer>().color = new Color(1f,1f,1f,minAlpha);

		selected = false;
		LerpHighlight();
	}
	
	
	void Update() {
		// A powered socket with no plug shows the sparks in their correct state.
		if(plugInside==null && power) {
			fx.GetComponent<Animator>().SetBool("correct", true);
			fx.GetComponent<SpriteRenderer>().enabled = true;
		}

		if(!power) {
			fx.GetComponent<SpriteRenderer>().enabled = false;
		}

		LerpHighlight();
	}

	public void Select(bool s) {
		selected = s;
	}

	private void PlugIn(GameObject plug) {
		fx.GetComponent<SpriteRenderer>().enabled = false;

		Select(false);

		ElectroPlugController plugCtrl = plug.GetComponent<ElectroPlugController>();

		// Freezes the plug and turns off its colliders so it stays at plugOffset and no longer
		// reacts to contact.
		plug.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
		plug.transform.position = (Vector2)transform.position + plugOffset; 
		plug.GetComponent<BoxCollider2D>().enabled = false;
		plug.GetComponent<CircleCollider2D>().enabled = false;

		// Takes the plug out of the player's hands.
		playerActions.pickUp = null;
		plugInside = plug;

		plugCtrl.SetSocket(gameObject);
		plugCtrl.SetAnimation(plugCtrl.GetAnimState()!=0? 3 : 2);

		GameObject GO_oSocket = plug.GetComponent<ElectroPlugController>().GetOtherSocket();
		// Null while the cable's other end sits in no socket; then every mode below skips linking
		// and refusal.
		ElectroSocketScript oSocket = !GO_oSocket? null : GO_oSocket.GetComponent<ElectroSocketScript>();

		bool same = false;
		bool diff = true;
		
		// Either output accepts only an input at the other end, so two outputs are refused.
		if(socketMode == SocketMode.G_OUT) {
			if(GO_oSocket != null) {
				
				diff = oSocket.GetSocketMode() != SocketMode.G_OUT && oSocket.GetSocketMode() != SocketMode.S_OUT;

				if(diff && !same) {
					energyReciever = plug.GetComponent<ElectroPlugController>().GetOtherSocket();
					energyReciever.GetComponent<ElectroSocketScript>().energySource = gameObject;

				}
				// refuse connection
				else {
					fx.GetComponent<Animator>().SetBool("correct", false);
					gameManager.SendMessage("BadCable", gameObject);		
				}
			}
		}

		if(socketMode == SocketMode.S_OUT) {
			if(GO_oSocket != null) {

				// True when the other socket already lists this one as its receiver, which also
				// counts as a refusal.
				same = (oSocket.energyReciever == gameObject);
				diff = oSocket.GetSocketMode() != SocketMode.G_OUT && oSocket.GetSocketMode() != SocketMode.S_OUT;

				if(diff && !same) {
					energyReciever = plug.GetComponent<ElectroPlugController>().GetOtherSocket();
					energyReciever.GetComponent<ElectroSocketScript>().energySource = gameObject;

				}
				// refuse connection
				else {
					fx.GetComponent<Animator>().SetBool("correct", false);
					gameManager.SendMessage("BadCable", gameObject);		
				}
			}
		}

		if(socketMode == SocketMode.S_IN) {
			if(GO_oSocket != null) {

				// For inputs, a link already running from this socket into the other counts as a
				// refusal.
				same = (oSocket.energySource == gameObject);
				diff = (oSocket.GetSocketMode() != SocketMode.O_IN) && oSocket.GetSocketMode() != SocketMode.S_IN ;

				if(diff && !same) {
					energySource = GO_oSocket;
					oSocket.energyReciever = gameObject;
				}
				// refuse connection
				else {
					fx.GetComponent<Animator>().SetBool("correct", false);
					gameManager.SendMessage("BadCable", gameObject);
				}
			}
		}

		if(socketMode == SocketMode.O_IN) {
			if(GO_oSocket != null) {
				diff = oSocket.GetSocketMode() != SocketMode.O_IN && oSocket.GetSocketMode() != SocketMode.S_IN ;

				if(diff && !same) {
					energySource = GO_oSocket;
					oSocket.energyReciever = gameObject;
				}
				// refuse connection
				else {
					fx.GetComponent<Animator>().SetBool("correct", false);
					gameManager.SendMessage("BadCable", gameObject);		
				}
			}
		}

		// Runs after every insertion, whether the link was accepted or refused.
		Lights.Power();
	}

	public void PullOut() {
		plugInside.SendMessage("Grab", playerActions.transform);
		Select(true);

		// Cuts power before the links are cleared, so the old receiver still gets the Power(false)
		// message.
		Power(false);


		if(socketMode == SocketMode.G_OUT) {
			if(energyReciever) {
				energyReciever.GetComponent<ElectroSocketScript>().energySource = null;
				energyReciever = null;
			}
		}

		if(socketMode == SocketMode.S_OUT) {
			if(energyReciever) {
				energyReciever.GetComponent<ElectroSocketScript>().energySource = null;
				energyReciever = null;
			}
		}

		if(socketMode == SocketMode.S_IN) {
			if(energySource) {
				energySource.GetComponent<ElectroSocketScript>().energyReciever = null;
				energySource = null;
			}
		}

		if(socketMode == SocketMode.O_IN) {
			if(energySource) {
				energySource.GetComponent<ElectroSocketScript>().energyReciever = null;
				energySource = null;
			}
		}


		plugInside.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
		plugInside.GetComponent<ElectroPlugController>().SetSocket(null);
		plugInside = null;
	}

	/// <summary>
	/// Sets the flag and forwards it to the receiver, which may forward it further down its own
	/// link.
	/// </summary>
	public void Power(bool power) {
		this.power = power;

		if(energyReciever != null) {
			this.power = power;
			energyReciever.SendMessage("Power", power);
		}

		// Only S_OUT sockets recolor their connection line.
		if(socketMode == SocketMode.S_OUT) {
			ChangeColor(power);
		}
	}

	/// <summary>
	/// Keeps an editor label in step with the selected mode.
	/// </summary>
	void OnValidate() {
		if(transform.Find("Text")) { 

			TextMesh myText = transform.Find("Text").GetComponent<TextMesh>(); 

			if(socketMode == SocketMode.G_OUT) {
				myText.text = "G_OUT";
			}

			if(socketMode == SocketMode.S_OUT) {
				myText.text = "S_OUT";
			}

			if(socketMode == SocketMode.S_IN) {
				myText.text = "S_IN";
			}

			if(socketMode == SocketMode.O_IN) {
				myText.text = "O_IN";
			}

		}
	}

	void LerpHighlight() {
		// Cancels any inherited rotation so the highlight stays upright.
		highlight.transform.eulerAngles = new Vector3(0,0,0);

		if(selected) {
			if(alphaT < 1) {
				// At speed 7 and 60 fps this adds about 0.117 per frame; it can pass 1 for one
				// frame before being set back to 1.
				alphaT += highlightSpeed * Time.deltaTime;
			}
			else alphaT = 1;
		}
		else {
			if(alphaT > 0) {
				alphaT -= highlightSpeed * Time.deltaTime;
			}
			else alphaT = 0;
		}

		// Maps alphaT from 0 to 1 onto the range minAlpha to maxAlpha.
		highlight.GetComponent<SpriteRenderer>().color = new Color(1f,1f,1f, minAlpha + alphaT * (maxAlpha-minAlpha));
	}

	public SocketMode GetSocketMode() {
		return socketMode;
	}

	void OnDrawGizmos() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.position, (Vector2)transform.position + plugOffset);
	}

	void ChangeColor(bool isOn) {
		// The connection line is optional; without it no color change happens.
		if(!connection) return;

		connection.GetComponent<LineRenderer>().startColor = isOn? connectionOn: connectionOff;
		connection.GetComponent<LineRenderer>().endColor = isOn? connectionOn: connectionOff;
	}

}
