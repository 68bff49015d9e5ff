/*
 * Builds a whole playable scene through small static helpers that each add one object or component
 * and set its fields, and keeps the objects the host inspects in public fields and lists. Build
 * empties the engine before Make runs, so every call starts from nothing at frame 0. Make's order
 * carries real dependencies: cables come before the electro sockets that take their plugs through
 * Cable(n), and the platform and trap door before the sockets that name them. The player also
 * comes before the camera that follows it. Step and Play then push keys into Input and advance the
 * engine one frame per step.
 */
using System.Collections.Generic;
using System.Linq;
using PathMesh2D;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds the one level in code, as Unity would load it from its scene, with the
/// objects, names, children, components and settings that the scripts look up, and presses keys
/// through the stand-in engine one frame at a time. Objects are made in the order their Start
/// methods rely on. The floor's top is y = 0 and the player walks from x = 0 to the right:
/// bulb, global light socket, G_OUT → S_IN ⇒ S_OUT → O_IN (light), the second light socket and
/// bulb, G_OUT → O_IN (platform, trap door), the lifting platform, the door, the trap door; to the
/// left lie the enemy, the ladder and the path mesh.
/// </summary>
public class Level
{
	/// <summary>
	/// Given to the door; Program ends the run when any scene other than this level's own name is
	/// requested.
	/// </summary>
	public const string NextScene = "Level2";

	/// <summary>
	/// Null until Make has run; Program's Status reads most of these, so renaming or dropping one
	/// breaks its report.
	/// </summary>
	public GameObject Player, GameManager, Lights, Camera, Door, Platform, TrapDoor, Ladder, PathMesh, Enemy, Gui;
	/// <summary>
	/// Filled in creation order, so Bulbs[0] is the bulb at x = 2 and Bulbs[1] the one at x = 14.6;
	/// Status lists them in this order.
	/// </summary>
	public readonly List<GameObject> Bulbs = new List<GameObject>();
	/// <summary>
	/// LightSockets[0] is lit by the global light and LightSockets[1] is the receiver named by
	/// O_IN_Light, as set further down.
	/// </summary>
	public readonly List<GameObject> LightSockets = new List<GameObject>();
	public readonly List<GameObject> ElectroSockets = new List<GameObject>();
	/// <summary>
	/// Indexed from one through Cable(n): ElectroCable1 is Cables[0].
	/// </summary>
	public readonly List<GameObject> Cables = new List<GameObject>();

	/// <summary>
	/// Shared tint of every Highlight child: white at alpha 0.8.
	/// </summary>
	static readonly Color highlight = new Color(1, 1, 1, 0.8f);
	static readonly Color gray = new Color(0.5f, 0.5f, 0.5f);

	/// <summary>
	/// Returns a fresh level; Program calls it again to start over, which also drops every object
	/// of the previous build.
	/// </summary>
	public static Level Build()
	{
		// Must come first: it destroys the old scene and resets time, physics, input, played
		// sounds and the scene request, so a rebuilt level begins at frame 0 with nothing
		// requested.
		Engine.Clear();
		// Program compares requested scenes with this name to decide between restarting and
		// ending.
		SceneManager.sceneName = "Level";
		var level = new Level();
		level.Make();
		return level;
	}

	/// <summary>
	/// First throws when no socket has that name; valid names are those passed to MakeSocket, such
	/// as "S_IN" or "G_OUT2".
	/// </summary>
	public GameObject Socket(string name) { return ElectroSockets.First(s => s.name == name); }
	/// <summary>
	/// One-based: Cable(2) is Cables[1], the cable whose plugs start in S_OUT and O_IN_Light; 0 or
	/// 4 throws.
	/// </summary>
	public GameObject Cable(int number) { return Cables[number - 1]; }

	// One frame with these keys held, by Unity's names; none for an empty list.
	public void Step(params string[] keys)
	{
		// Keys are set before the frame runs so that its Update calls see them; Engine.Frame ends
		// by calling Input.EndFrame.
		Input.SetKeys(keys);
		Engine.Frame();
	}

	// Holds the keys ("d", "d+e", "d+[+]", "-" for none) for a number of frames; stops early once
	// a scene is asked for. The '+' inside the key name "[+]" joins nothing.
	public void Play(string keys, int frames)
	{
		// Splits on a '+' that is neither after '[' nor before ']': "d+e" gives d and e, "d+[+]"
		// gives d and [+], while "-" gives no keys at all.
		string[] held = keys == "-" ? new string[0] : System.Text.RegularExpressions.Regex.Split(keys, @"(?<!\[)\+(?!\])");
		// The request is checked before each step, so a scene asked for during step 40 of
		// Play("d", 100) ends the loop after 40 frames.
		for (int i = 0; i < frames && SceneManager.requested == null; i++) Step(held);
	}

	/// <summary>
	/// Creates the object with its position relative to its parent and z always 0; a null tag or
	/// layer leaves the object's default.
	/// </summary>
	static GameObject Make(string name, Transform parent, float x, float y, string tag = null, string layer = null)
	{
		var g = new GameObject(name);
		// False keeps the local values, so the next line's position is relative to the parent
		// rather than converted from world space.
		g.transform.SetParent(parent, false);
		g.transform.localPosition = new Vector3(x, y, 0);
		if (tag != null) g.tag = tag;
		// NameToLayer yields a layer index for the object, unlike the bit mask that
		// LayerMask.GetMask builds in Make.
		if (layer != null) g.layer = LayerMask.NameToLayer(layer);
		return g;
	}

	/// <summary>
	/// A sprite carrying only a name; code that compares sprites compares these exact instances, as
	/// Status does with the door's open sprite.
	/// </summary>
	static Sprite Art(string name) { return new Sprite { name = name }; }
	static AudioClip Sound(string name) { return new AudioClip { name = name }; }

	static SpriteRenderer Sprite(GameObject g, string art, Color color)
	{
		var r = g.AddComponent<SpriteRenderer>();
		r.sprite = Art(art);
		r.color = color;
		return r;
	}

	/// <summary>
	/// T lets any BoxCollider2D type with a parameterless constructor be added; the offset shifts
	/// the box from the object's origin, as the platform's side probes need.
	/// </summary>
	static T Box<T>(GameObject g, float w, float h, bool trigger, float ox = 0, float oy = 0) where T : BoxCollider2D, new()
	{
		var c = g.AddComponent<T>();
		c.size = new Vector2(w, h);
		c.isTrigger = trigger;
		c.offset = new Vector2(ox, oy);
		return c;
	}

	static CircleCollider2D Circle(GameObject g, float r, bool trigger)
	{
		var c = g.AddComponent<CircleCollider2D>();
		c.radius = r;
		c.isTrigger = trigger;
		return c;
	}

	static Rigidbody2D Body(GameObject g, RigidbodyType2D type)
	{
		var b = g.AddComponent<Rigidbody2D>();
		b.bodyType = type;
		return b;
	}

	/// <summary>
	/// A child named Highlight at the parent's origin, tinted with the shared translucent white.
	/// </summary>
	static GameObject Highlight(Transform parent)
	{
		GameObject h = Make("Highlight", parent, 0, 0);
		Sprite(h, "Highlight", highlight);
		return h;
	}

	/// <summary>
	/// A child named Connection holding a LineRenderer; callers store its transform in a script's
	/// connection field.
	/// </summary>
	static LineRenderer Line(Transform parent)
	{
		return Make("Connection", parent, 0, 0).AddComponent<LineRenderer>();
	}

	void Make()
	{
		// A bit mask, not a layer index; the floor and walls are put on the Ground layer below, so
		// this mask covers them for the bulbs and the player.
		int ground = LayerMask.GetMask("Ground");

		// Prefabs that the scripts instantiate: blank placeholders kept out of the level.
		GameObject sparks = Engine.Prefab("Sparks");
		// Prefab objects stay out of the scene list, so the engine never starts or updates them;
		// sparks is handed to all seven electro sockets.
		sparks.AddComponent<SpriteRenderer>().sprite = Art("Sparks");
		sparks.AddComponent<Animator>();
		GameObject brokenRamp = Engine.Prefab("BrokenRamp");
		brokenRamp.AddComponent<SpriteRenderer>().sprite = Art("BrokenRamp");

		GameManager = Make("Game Manager", null, 0, 0);
		var manager = GameManager.AddComponent<GameManagerScript>();
		// Three cable colours for the unpowered state; cableOn is the single powered colour.
		manager.cableOff.AddRange(new[] { new Color(0.5f, 0, 0), new Color(0, 0, 0.5f), new Color(0.4f, 0.4f, 0) });
		manager.cableOn = Color.yellow;
		manager.foreGround = Make("Foreground", null, 0, 0, "GameLayer");

		// The player is made early: behaviours start in the order objects were made, and the
		// camera set up at the end targets Player.transform.
		MakePlayer(ground);

		// Light sockets: the first lit by the global light, the second fed by an O_IN socket.
		GameObject allLight = Make("AllLightSockets", null, 0, 0);
		// Each entry is an x position and whether the global light feeds that socket: x = 4
		// global, x = 13.5 named as the receiver of O_IN_Light.
		foreach (var (x, global) in new[] { (4f, true), (13.5f, false) })
		{
			// Named LightSocket1 and LightSocket2 from the count before the add; Status shows a
			// socketed bulb by this holder's name.
			GameObject holder = Make("LightSocket" + (LightSockets.Count + 1), allLight.transform, x, 0);
			// The socket sits 0.8 above its holder on the floor; its 1 by 1.2 trigger box spans y
			// 0.2 to 1.4.
			GameObject socket = Make("Light_Socket", holder.transform, 0, 0.8f, "Light_Socket");
			Sprite(socket, "LightSocketOff", Color.white);
			Box<BoxCollider2D>(socket, 1, 1.2f, true);
			var s = socket.AddComponent<LightSocketScript>();
			s.global = global;
			s.onSprite = Art("LightSocketOn");
			s.offSprite = Art("LightSocketOff");
			s.connectionOn = Color.yellow;
			s.connectionOff = gray;
			s.connection = Line(socket.transform).transform;
			Highlight(socket.transform);
			LightSockets.Add(socket);
		}

		foreach (float x in new[] { 2f, 14.6f })
		{
			// Bulb1 lies at x = 2, left of the first light socket at 4; Bulb2 at 14.6, right of
			// the second at 13.5.
			GameObject bulb = Make("Bulb" + (Bulbs.Count + 1), null, x, 0.2f, "Light_Bulb", "Prop_Play");
			Sprite(bulb, "BulbOff", Color.white);
			Body(bulb, RigidbodyType2D.Dynamic);
			// A trigger circle of radius 0.35 reaches past the solid circles of radius 0.15 around
			// the bulb.
			Circle(bulb, 0.35f, true);
			Circle(bulb, 0.15f, false);
			Circle(bulb, 0.15f, false);
			var b = bulb.AddComponent<BulbController>();
			b.bulbOn = Art("BulbOn");
			b.bulbOff = Art("BulbOff");
			b.highlightSpeed = 4;
			b.layerMask = ground;
			Sprite(Make("Shine", bulb.transform, 0, 0), "Shine", Color.white);
			Highlight(bulb.transform);
			Bulbs.Add(bulb);
		}

		// The name matters: DoorScript finds this object with
		// GameObject.Find("GlobalLightManager") to set InDoor.
		Lights = Make("GlobalLightManager", null, 0, 0);
		Lights.AddComponent<LightController>();

		// Cables: the first plug of each sits in its socket from the start; the second cable's
		// second plug too.
		GameObject allCables = Make("AllElectroCables", null, 0, 0);
		// Plug A of cables 1 and 3 sits at the x of G_OUT1 and G_OUT2 at socket height 0.5; cable
		// 2 runs from S_OUT at 10.5 to O_IN_Light at 12.
		MakeCable(allCables.transform, 6, 0.5f, 7.6f, 0.2f);
		MakeCable(allCables.transform, 10.5f, 0.5f, 12, 0.5f);
		MakeCable(allCables.transform, 15.6f, 0.5f, 17.1f, 0.2f);

		GameObject allSockets = Make("AllElectroSockets", null, 0, 0);
		// The cables exist already, so Find("PlugA") on the cable's transform returns the plug
		// child that this socket starts holding.
		MakeSocket(allSockets.transform, "G_OUT1", ElectroSocketScript.SocketMode.G_OUT, 6, sparks, Cable(1).transform.Find("PlugA"));
		// S_IN, O_IN_Platform and O_IN_TrapDoor start empty; the loose plug B of cable 1 (x 7.6)
		// lies between G_OUT1 and S_IN, that of cable 3 (17.1) between G_OUT2 and O_IN_Platform.
		GameObject sIn = MakeSocket(allSockets.transform, "S_IN", ElectroSocketScript.SocketMode.S_IN, 9, sparks, null);
		GameObject sOut = MakeSocket(allSockets.transform, "S_OUT", ElectroSocketScript.SocketMode.S_OUT, 10.5f, sparks, Cable(2).transform.Find("PlugA"));
		GameObject oLight = MakeSocket(allSockets.transform, "O_IN_Light", ElectroSocketScript.SocketMode.O_IN, 12, sparks, Cable(2).transform.Find("PlugB"));
		MakeSocket(allSockets.transform, "G_OUT2", ElectroSocketScript.SocketMode.G_OUT, 15.6f, sparks, Cable(3).transform.Find("PlugA"));
		GameObject oPlatform = MakeSocket(allSockets.transform, "O_IN_Platform", ElectroSocketScript.SocketMode.O_IN, 18.5f, sparks, null);
		GameObject oTrap = MakeSocket(allSockets.transform, "O_IN_TrapDoor", ElectroSocketScript.SocketMode.O_IN, 20, sparks, null);
		// Sets the object each socket names as its receiver: S_IN names S_OUT and O_IN_Light names
		// the second light socket.
		sIn.GetComponent<ElectroSocketScript>().energyReciever = sOut;
		oLight.GetComponent<ElectroSocketScript>().energyReciever = LightSockets[1];

		// The platform and trap door must exist before their sockets can name them as receivers.
		MakePlatform(brokenRamp);
		oPlatform.GetComponent<ElectroSocketScript>().energyReciever = Platform;
		MakeTrapDoor();
		oTrap.GetComponent<ElectroSocketScript>().energyReciever = TrapDoor;

		// Centred 0.75 up with a 1.5-high trigger box, so it stands on the floor from y 0 to 1.5.
		Door = Make("Door", null, 25, 0.75f, "Door");
		Sprite(Door, "DoorClosed", Color.white);
		Box<BoxCollider2D>(Door, 1, 1.5f, true);
		var door = Door.AddComponent<DoorScript>();
		door.nextScene = NextScene;
		// Status calls the door open only when the renderer holds this very instance, which
		// OpenDoor sets.
		door.openSprite = Art("DoorOpen");

		// Two units left of the player's start; EnemyScript.GoAway destroys it.
		Enemy = Make("Enemy", null, -2, 0.5f, "Enemy");
		Sprite(Enemy, "Enemy", Color.white);
		Circle(Enemy, 0.4f, true);
		Enemy.AddComponent<EnemyScript>();

		// Centred at y = 2 with height 4, the ladder's trigger spans y 0 to 4.
		Ladder = Make("Ladder", null, -4, 2, "Ladder");
		Sprite(Ladder, "Ladder", Color.white);
		Box<BoxCollider2D>(Ladder, 1, 4, true);
		var ladder = Ladder.AddComponent<LadderScript>();
		ladder.active = Color.yellow;
		ladder.inactive = gray;

		// A stair of two paths: an open foot at the right, a junction, an open end at the left.
		PathMesh = Make("PathMesh", null, -10, 0.45f, "Path");
		var mesh = PathMesh.AddComponent<PathMesh2DScript>();
		// indexId runs 0, 1, 2 in the order the nodes are added; only Foot and Top are open.
		mesh.pathNodes.Add(new PathNode2D(new Vector2(4, 0), "Foot") { indexId = 0, open = true });
		mesh.pathNodes.Add(new PathNode2D(new Vector2(2, 2), "Junction") { indexId = 1 });
		mesh.pathNodes.Add(new PathNode2D(new Vector2(0, 2), "Top") { indexId = 2, open = true });
		mesh.paths.Add(new Path2D(0, 1));
		mesh.paths.Add(new Path2D(1, 2));
		// Runs after all three nodes and both paths are in place.
		mesh.ReBuildColliders();

		// The floor, centred at x = 8 and y = -0.5 with size 44 by 1, spans x -14 to 30 with its
		// top at y = 0; the walls, 1 wide and 6 high at y = 2.5, cover x -15 to -14 and 30 to 31
		// and y -0.5 to 5.5.
		foreach (var (name, x, w) in new[] { ("Floor", 8f, 44f), ("WallLeft", -14.5f, 1f), ("WallRight", 30.5f, 1f) })
		{
			GameObject wall = Make(name, null, x, name == "Floor" ? -0.5f : 2.5f, "Ground", "Ground");
			Box<BoxCollider2D>(wall, w, name == "Floor" ? 1 : 6, false);
		}

		Gui = Make("GUI", null, 0, 0);
		var gui = Gui.AddComponent<GUIManager>();
		// Status prints this Text's content as its gui field.
		gui.derText = Make("Text", Gui.transform, 0, 0).AddComponent<Text>();
		gui.textString = "";

		GameObject background = Make("Background", null, 0, 0);
		Make("NearLimit", background.transform, 0, 0);
		// Make always sets z = 0, so each layer's depth is set afterwards: near limit 0, hills 4,
		// mountains 8, far limit 10.
		foreach (var (name, z) in new[] { ("Hills", 4f), ("Mountains", 8f) })
		{
			GameObject layer = Make(name, background.transform, 0, 0);
			layer.transform.localPosition = new Vector3(0, 0, z);
			Sprite(Make(name + "Sprite", layer.transform, 0, 2), name, Color.white);
		}
		Make("FarLimit", background.transform, 0, 0).transform.localPosition = new Vector3(0, 0, 10);

		Camera = Make("Main Camera", null, 0, 0.45f, "MainCamera");
		// Overrides Make's z of 0, putting the camera at z = -16, in front of the level drawn at z
		// = 0 and the background at z 4 to 10.
		Camera.transform.localPosition = new Vector3(0, 0.45f, -16);
		Camera.AddComponent<Camera>();
		// Two sources on one object, DarkMusic added before LightMusic.
		Camera.AddComponent<AudioSource>().clip = Sound("DarkMusic");
		Camera.AddComponent<AudioSource>().clip = Sound("LightMusic");
		var cam = Camera.AddComponent<CameraControler>();
		cam.target = Player.transform;
		cam.depthColor = true;
		cam.fade = Make("Fade", Camera.transform, 0, 0);
		Sprite(cam.fade, "Fade", Color.black);
		// The reset prompt starts hidden; Status reports it through this renderer's enabled flag.
		Sprite(Make("Reset", Camera.transform, 0, 0), "ResetPrompt", Color.white).enabled = false;
	}

	void MakePlayer(int ground)
	{
		// The name must stay "Player": DoorScript matches colliders by that name.
		Player = Make("Player", null, 0, 0.45f, "Player", "Player");
		Sprite(Player, "Player", Color.white).flipX = true;
		Body(Player, RigidbodyType2D.Dynamic);
		Box<BoxCollider2D>(Player, 0.5f, 1, false);
		Player.AddComponent<DistanceJoint2D>().enabled = false;
		Player.AddComponent<AudioSource>();
		// The animator calls ResetAnimState's OnStateExit when its integer state is one of 8 to 13
		// and the one-second clip of that state has played.
		Player.AddComponent<Animator>().AddBehaviour(new ResetAnimState(), 8, 9, 10, 11, 12, 13);

		var state = Player.AddComponent<PlayerState>();
		state.invincible = false;
		string[] clips = { "Clip0", "Clip1", "Land", "Pickup", "Drop", "PlugIn", "PlugOut", "BulbIn", "BulbOut" };
		// Nine clips in this fixed order, built through the Sound helper as a method group.
		state.myClips = clips.Select(Sound).ToArray();
		state.StepSounds = Enumerable.Range(1, 10).Select(i => Sound("Step" + i)).ToArray();

		var actions = Player.AddComponent<PlayerActions>();
		actions.colRegular = Color.white;
		actions.colInteract = Color.yellow;

		var movement = Player.AddComponent<PlayerMovement>();
		movement.walkSpeed = 3;
		movement.climbSpeed = 2;
		movement.fallThreshold = 0.6f;
		movement.ground = ground;

		// Status reads AnimText and ItemText by these child names for the animation and
		// carried-item parts of its line.
		Make("AnimText", Player.transform, 0, 1).AddComponent<TextMesh>();
		Make("ItemText", Player.transform, 0, 1.3f).AddComponent<TextMesh>();
		// Carry point 0.4 ahead and 0.2 up, tilted 20 degrees about z.
		Make("CarryOffset", Player.transform, 0.4f, 0.2f).transform.localEulerAngles = new Vector3(0, 0, 20);
		Make("PlaceOffset", Player.transform, 0.7f, -0.25f);
		Sprite(Make("Spotlight", Player.transform, 0, 0), "Spotlight", Color.white);
		Sprite(Make("Shine", Player.transform, 0, 0), "Shine", Color.white);
	}

	// A cable from plug A to plug B with three segments between them.
	void MakeCable(Transform parent, float ax, float ay, float bx, float by)
	{
		// Count plus one before the add at the end gives ElectroCable1 to ElectroCable3.
		GameObject cable = Make("ElectroCable" + (Cables.Count + 1), parent, 0, 0);
		GameObject segments = Make("Cable", cable.transform, 0, 0);
		Rigidbody2D previous = null;
		for (int i = 1; i <= 3; i++)
		{
			// Segments sit at the quarter points between the plugs' x, all at y = 0.2: for cable 1
			// (6 to 7.6) at 6.4, 6.8 and 7.2.
			GameObject seg = Make("Segment" + i, segments.transform, ax + (bx - ax) * i / 4, 0.2f, "Cable");
			Sprite(seg, "CableSegment", Color.white);
			Rigidbody2D body = Body(seg, RigidbodyType2D.Dynamic);
			Box<BoxCollider2D>(seg, 0.35f, 0.08f, false);
			var hinge = seg.AddComponent<HingeJoint2D>();
			hinge.anchor = new Vector2(-0.2f, 0);
			hinge.connectedAnchor = new Vector2(0.2f, 0);
			// Segment1 gets null here, since no body precedes it; it is joined to plug A after the
			// plugs exist.
			hinge.connectedBody = previous;
			previous = body;
		}
		GameObject plugA = MakePlug(cable.transform, "PlugA", ax, ay);
		GameObject plugB = MakePlug(cable.transform, "PlugB", bx, by);
		// Completes the chain plug A, Segment1, Segment2, Segment3, plug B; previous now holds
		// Segment3's body for plug B's hinge.
		segments.transform.GetChild(0).GetComponent<HingeJoint2D>().connectedBody = plugA.GetComponent<Rigidbody2D>();
		// Distance joints point both ways between the two plugs.
		plugA.GetComponent<DistanceJoint2D>().connectedBody = plugB.GetComponent<Rigidbody2D>();
		plugB.GetComponent<DistanceJoint2D>().connectedBody = plugA.GetComponent<Rigidbody2D>();
		plugB.GetComponent<HingeJoint2D>().connectedBody = previous;

		// Five positions: the two plugs and three segments.
		cable.AddComponent<LineRenderer>().positionCount = 5;
		var c = cable.AddComponent<ElectroCable>();
		c.plugA = plugA;
		c.plugB = plugB;
		c.width = 0.1f;
		c.collRatio = 0.8f;
		Cables.Add(cable);
	}

	static GameObject MakePlug(Transform cable, string name, float x, float y)
	{
		GameObject plug = Make(name, cable, x, y, "Electro_Plug");
		Sprite(plug, "Plug", Color.white);
		Body(plug, RigidbodyType2D.Dynamic);
		Box<BoxCollider2D>(plug, 0.3f, 0.3f, false);
		// A solid 0.3 box and a trigger circle of radius 0.3 on each plug.
		Circle(plug, 0.3f, true);
		plug.AddComponent<DistanceJoint2D>();
		plug.AddComponent<HingeJoint2D>();
		plug.AddComponent<Animator>();
		plug.AddComponent<ElectroPlugController>().highlightOffset = new Vector3(0.2f, 0, 0);
		Highlight(plug.transform);
		return plug;
	}

	GameObject MakeSocket(Transform parent, string name, ElectroSocketScript.SocketMode mode, float x, GameObject sparks, Transform plug)
	{
		// At y = 0.5 the 1 by 1 trigger box spans y 0 to 1, resting on the floor.
		GameObject socket = Make(name, parent, x, 0.5f, "Electro_Socket");
		Sprite(socket, "ElectroSocket", Color.white);
		Box<BoxCollider2D>(socket, 1, 1, true);
		var s = socket.AddComponent<ElectroSocketScript>();
		s.socketMode = mode;
		s.sparks = sparks;
		s.connectionOn = Color.yellow;
		s.connectionOff = gray;
		s.connection = Line(socket.transform).transform;
		// A null plug leaves the socket empty.
		if (plug != null) s.plugInside = plug.gameObject;
		Highlight(socket.transform);
		Make("Text", socket.transform, 0, 0.7f).AddComponent<TextMesh>();
		ElectroSockets.Add(socket);
		return socket;
	}

	// A lifting platform in binary mode: points 0, 1 and 2 above its base, four side probes.
	void MakePlatform(GameObject brokenRamp)
	{
		// Its base sits at x = 22, between O_IN_TrapDoor at 20 and the door at 25.
		Platform = Make("LiftingPlatform", null, 22, 0);
		Platform.AddComponent<AudioSource>();
		Platform.AddComponent<AudioSource>();
		GameObject lift = Make("Platform", Platform.transform, 0, 0);
		Sprite(lift, "PlatformOff", Color.white);
		Body(lift, RigidbodyType2D.Kinematic);
		// The polygon trigger is added before the four solid 0.2 by 0.4 probes at x -0.7, -0.4,
		// 0.4 and 0.7, each raised 0.3.
		lift.AddComponent<PolygonCollider2D>().isTrigger = true;
		Box<BoxCollider2D>(lift, 0.2f, 0.4f, false, -0.7f, 0.3f);
		Box<BoxCollider2D>(lift, 0.2f, 0.4f, false, -0.4f, 0.3f);
		Box<BoxCollider2D>(lift, 0.2f, 0.4f, false, 0.7f, 0.3f);
		Box<BoxCollider2D>(lift, 0.2f, 0.4f, false, 0.4f, 0.3f);
		lift.AddComponent<AudioSource>();
		var sound = lift.AddComponent<PlatformScript>();
		sound.leftClip = Sound("DragLeft");
		sound.rightClip = Sound("DragRight");
		sound.landingClip = Sound("CableLanding");

		GameObject points = Make("Points", Platform.transform, 0, 0);
		Make("P0", points.transform, 0, 0);
		// P1 carries the Preview sprite; Status reads the lift child's local y, which starts at 0.
		Sprite(Make("Preview", Make("P1", points.transform, 0, 2).transform, 0, 0), "Preview", Color.white);
		Make("P2", points.transform, 0, 3);
		GameObject joints = Make("Joints", Platform.transform, 0, 0);
		Sprite(Make("Joint1", joints.transform, -0.5f, 0), "JointOff", Color.white);
		Sprite(Make("Joint2", joints.transform, 0.5f, 0), "JointOff", Color.white);

		var p = Platform.AddComponent<BasicPlatform>();
		p.pointParent = points.transform;
		p.brokenRampPaticles = brokenRamp;
		p.polyScale = Vector2.one;
		p.groundLayer = LayerMask.GetMask("Ground");
		// One mask built from the ten layer names Cable1 to Cable10.
		p.cableLayer = LayerMask.GetMask(Enumerable.Range(1, 10).Select(i => "Cable" + i).ToArray());
		p.connection = Line(Platform.transform).transform;
		SetPlatformArt(p);
		p.upSound = Sound("PlatformUp");
		p.downSound = Sound("PlatformDown");
		p.haltSound = Sound("PlatformHalt");
		p.failSounds = new[] { Sound("Fail1"), Sound("Fail2"), Sound("Fail3") };
	}

	/// <summary>
	/// Art and colours shared by the lifting platform and the trap door's painting BasicPlatform.
	/// </summary>
	static void SetPlatformArt(BasicPlatform p)
	{
		p.platformOn = Art("PlatformOn");
		p.platformOff = Art("PlatformOff");
		p.jointOn = Art("JointOn");
		p.jointOff = Art("JointOff");
		p.connectionOn = Color.yellow;
		p.connectionOff = gray;
	}

	// The trap door slides right when powered; it colours itself through a BasicPlatform that only
	// paints (disabled, so it never moves).
	void MakeTrapDoor()
	{
		// At x = 28 and 2.5 up; Status prints its world x, which starts at 28.
		TrapDoor = Make("TrapDoor", null, 28, 2.5f);
		Sprite(TrapDoor, "PlatformOff", Color.white);
		Box<BoxCollider2D>(TrapDoor, 1.5f, 0.2f, false);
		TrapDoor.AddComponent<TrapDoor>().movePoint = new Vector2(1, 0);
		var p = TrapDoor.AddComponent<BasicPlatform>();
		// Disabled behaviours get neither Start nor Update from Engine.Frame.
		p.enabled = false;
		p.platform = TrapDoor.transform;
		p.connection = Line(TrapDoor.transform).transform;
		SetPlatformArt(p);
	}
}
