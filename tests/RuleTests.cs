/*
 * Each test builds a fresh level with Play.Start and then drives it by key presses, by SendMessage
 * or by calling component methods directly. It checks the resulting component fields, the console
 * text captured by Play.Output, the clips recorded in AudioSource.played, or
 * SceneManager.requested. The tests are grouped by the component whose rule they exercise:
 * sockets, player, lights, platform, path mesh and game manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PathMesh2D;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The rules, branches and mistakes that the jobs rest on, grouped by the part that holds them.
/// </summary>
public class SocketRules
{
	/// <summary>
	/// G_OUT and S_OUT count as outputs and every other mode as not an output, so a link is
	/// expected only when exactly one side is an output. For example, G_OUT against S_OUT gives
	/// true != true, which is false, so no link and a buzz are expected.
	/// </summary>
	static bool IsOut(ElectroSocketScript.SocketMode m) { return m == ElectroSocketScript.SocketMode.G_OUT || m == ElectroSocketScript.SocketMode.S_OUT; }

	[Fact]
	public void EveryModeAgainstEveryMode_OnlyOutToInLinks()
	{
		foreach (ElectroSocketScript.SocketMode plugged in Enum.GetValues(typeof(ElectroSocketScript.SocketMode)))
			foreach (ElectroSocketScript.SocketMode other in Enum.GetValues(typeof(ElectroSocketScript.SocketMode)))
			{
				// A new level is built for each pair, so a link, plug or sparks state left by the
				// previous PlugIn cannot leak into this pair.
				Level level = Play.Start();
				var first = level.Get<ElectroSocketScript>("G_OUT1");
				var second = level.Get<ElectroSocketScript>("S_IN");
				first.socketMode = other;
				second.socketMode = plugged;
				// Sparks' "correct" is forced to true before plugging, so a false afterwards can
				// only come from this PlugIn rejecting the pair.
				Animator sparks = level.Socket("S_IN").transform.Find("Sparks(Clone)").GetComponent<Animator>();
				sparks.SetBool("correct", true);
				// Cable 1's PlugB is pushed into S_IN the way the game delivers a plug, and the
				// console text is kept to look for the buzz.
				string output = Play.Output(() => level.Socket("S_IN").SendMessage("PlugIn", level.Cable(1).transform.Find("PlugB").gameObject));

				bool expected = IsOut(plugged) != IsOut(other);
				// Either field counts as a link, because which one gets filled depends on which
				// side acted as the output.
				bool linked = second.energySource == first.gameObject || second.energyReciever == first.gameObject;
				Assert.True(expected == linked, plugged + " plugged to " + other);
				Assert.Equal(!expected, output.Contains("BUZZ BUZZ"));
				Assert.Equal(expected, sparks.GetBool("correct"));
			}
	}

	[Fact]
	public void PlugsSeatedAtTheStartLinkTheirSockets()
	{
		Level level = Play.Start();
		Assert.Same(level.Socket("O_IN_Light"), level.Get<ElectroSocketScript>("S_OUT").energyReciever);
		Assert.Same(level.Socket("S_OUT"), level.Get<ElectroSocketScript>("O_IN_Light").energySource);
		Assert.Same(level.Socket("S_IN"), level.Get<ElectroSocketScript>("S_OUT").energySource);
		// PlugA of cable 1 already sits in G_OUT1, which is why later tests treat PlugB as the
		// free end.
		Assert.Same(level.Cable(1).transform.Find("PlugA").gameObject, level.Get<ElectroSocketScript>("G_OUT1").plugInside);
	}
}

public class PlayerRules
{
	[Fact]
	public void PriorityItem_FreeBulbThenFreePlugThenAnyPlugThenAnyBulb()
	{
		Level level = Play.Start();
		var actions = level.Player.GetComponent<PlayerActions>();
		GameObject seatedBulb = level.Bulbs[0], freeBulb = level.Bulbs[1];
		// Seating bulb 0 makes it the occupied bulb, so the list mixes free and seated bulbs and
		// plugs.
		level.LightSockets[0].SendMessage("BulbIn", seatedBulb);
		GameObject seatedPlug = level.Cable(1).transform.Find("PlugA").gameObject, freePlug = level.Cable(1).transform.Find("PlugB").gameObject;
		actions.pickUpsInReach = new List<GameObject> { freeBulb, freePlug, seatedPlug, seatedBulb };

		// The expected order equals the priority order, so removing each winner exposes the next
		// one; once the list is empty there is no item.
		foreach (GameObject expected in new[] { freeBulb, freePlug, seatedPlug, seatedBulb })
		{
			Assert.Same(expected, actions.GetPriorityItem());
			actions.pickUpsInReach.Remove(expected);
		}
		Assert.Null(actions.GetPriorityItem());
	}

	[Fact]
	public void UninterruptableAnimation_GivesWayByPriority()
	{
		Level level = Play.Start();
		var state = level.Player.GetComponent<PlayerState>();
		// Clip 8 with second argument 1 freezes the player, and while it plays, requests with 2 or
		// 1 are refused.
		Assert.True(state.SetAnimation(8, 1));
		Assert.True(state.frozen);
		Assert.False(state.SetAnimation(2, 2));
		Assert.False(state.SetAnimation(2, 1));

		// After 32 frames, a request with second argument 2 is still refused but one with 1 is
		// taken, and taking it unfreezes the player.
		level.Play("-", 32);
		Assert.False(state.SetAnimation(0, 2));
		Assert.True(state.SetAnimation(2, 1));
		Assert.False(state.frozen);

		Assert.True(state.SetAnimation(9, 1));
		Assert.True(state.SetAnimation(6, 0));
		Assert.False(state.frozen);

		// Once the clip has played to its end, any request is taken.
		Assert.True(state.SetAnimation(10, 1));
		// This jumps clip 10 on layer 0 to normalized time 1, its end, without waiting for it to
		// play out.
		level.Player.GetComponent<Animator>().Play(10, 0, 1);
		Assert.True(state.SetAnimation(2, 2));
	}

	[Fact]
	public void InteractWithNothingInReach_DoesNothing()
	{
		Level level = Play.Start();
		// The short wait of 5 frames is enough, since nothing should start: no pick-up, no
		// animation change and no printed text.
		string output = Play.Output(() => level.Press("e", 5));
		Assert.Null(level.Player.GetComponent<PlayerActions>().pickUp);
		Assert.Equal("Idle", level.Anim());
		Assert.Equal("", output);
	}

	[Fact]
	public void SecondBulbToAnOccupiedSocket_IsDropped()
	{
		Level level = Play.Start();
		// Bulb 0 is seated at 3.6, bulb 1 is picked up at 15.1, and Interact is pressed at 4.5
		// next to the already full socket.
		level.Carry(1.6f, 3.6f);
		level.WalkTo(15.1f);
		level.Press("e", 30);
		level.WalkTo(4.5f);
		level.Press("e", 5);

		Assert.Same(level.Bulbs[0], level.LightSockets[0].GetComponent<LightSocketScript>().bulbInside);
		Assert.Null(level.Bulbs[1].GetComponent<BulbController>().GetSocket());
		Assert.Null(level.Player.GetComponent<PlayerActions>().pickUp);
		Assert.Equal("Drop", level.Anim());
	}

	[Fact]
	public void PlugIntoASocketBehindThePlayer_IsDropped()
	{
		Level level = Play.Start();
		// The plug from 7.2 is carried past S_IN, which the main loop fills at 8.5, to 9.3, so
		// that the socket lies behind the player.
		level.WalkTo(7.2f);
		level.Press("e", 30);
		level.WalkTo(9.3f);
		level.Press("e", 5);

		Assert.Null(level.Get<ElectroSocketScript>("S_IN").plugInside);
		Assert.Null(level.Player.GetComponent<PlayerActions>().pickUp);
		Assert.Equal("Drop", level.Anim());
	}
}

public class LightRules
{
	[Fact]
	public void Flicker_NeedsEnoughSwitchesEachWithinTheWindow()
	{
		Level level = Play.Start();
		string output = Play.Output(() =>
		{
			// Per the test's title, the first burst of four quick switches is too short and the
			// second burst of five switches is spaced too far apart, so neither counts as a
			// flicker and the enemy stays.
			for (int i = 0; i < 4; i++) level.Press("space", 2);
			level.Play("-", 30);
			for (int i = 0; i < 5; i++) level.Press("space", 14);
		});

		Assert.DoesNotContain("Flicker", output);
		Assert.NotNull(GameObject.Find("Enemy"));
	}

	[Fact]
	public void DoorBeforeEveryBulbIsLit_DoesNothing()
	{
		Level level = Play.Start();
		// With only the first bulb lit and the light on, the player stands in the door at 24.5,
		// but Interact must neither load a scene nor open the door.
		level.Carry(1.6f, 3.6f);
		level.Press("space", 5);
		level.WalkTo(24.5f);
		string output = Play.Output(() => level.Press("e", 10));

		Assert.True(level.Lights.GetComponent<LightController>().InDoor);
		Assert.Same(level.Door, level.Player.GetComponent<PlayerState>().collidingDoor);
		Assert.DoesNotContain("LOAD", output);
		Assert.Null(SceneManager.requested);
		Assert.Equal("DoorClosed", level.Door.GetComponent<SpriteRenderer>().sprite.name);
	}
}

public class PlatformRules
{
	// Blocked only when a side probe meets ground and a cable while its inner probe meets no ground.
	[Theory]
	[InlineData(0.2f, true, true)]
	[InlineData(0.2f, false, false)]
	[InlineData(0.5f, true, false)]
	public void OnTheWayUp_SafetyStopsOnlyWhenBlockedAtTheSide(float rockWidth, bool cable, bool stops)
	{
		Level level = Play.Start();
		var rock = new GameObject("Rock");
		rock.layer = LayerMask.NameToLayer("Ground");
		// The rock is centred at 21.1 + width/2, so its left edge is always at 21.1. A width of
		// 0.2 spans 21.1–21.3, while 0.5 reaches 21.6, where the inner probe also meets ground and
		// nothing stops.
		rock.transform.position = new Vector3(21.1f + rockWidth / 2, 1, 0);
		rock.AddComponent<BoxCollider2D>().size = new Vector2(rockWidth, 0.2f);
		// The cable's first point is moved onto the rock so that the side probe meets a cable
		// there.
		if (cable) level.Cable(1).transform.Find("Cable").GetChild(0).position = new Vector3(21.3f, 1, 0);
		Transform platform = level.Platform.transform.Find("Platform");

		string output = Play.Output(() =>
		{
			level.Platform.SendMessage("Power", true);
			level.Play("-", 40);
		});
		// Only whole lines equal to "BUMB" are counted, so a stop must print it exactly once.
		Assert.Equal(stops ? 1 : 0, output.Split('\n').Count(line => line == "BUMB"));
		Assert.Equal(stops, AudioSource.played.Any(clip => clip.StartsWith("Fail")));
		Assert.Equal(!stops, level.Platform.GetComponent<BasicPlatform>().powerControl);
		// After 100 more frames, a stopped platform rests at 0 and a free one has reached the
		// point at 2.
		level.Play("-", 100);
		Assert.Equal(stops ? 0 : 2, platform.localPosition.y, 3);
	}

	[Fact]
	public void ExternalMode_KeypadPicksPointsWhilePowered()
	{
		Level level = Play.Start();
		level.Platform.GetComponent<BasicPlatform>().triggerMode = BasicPlatform.TriggerMode.external;
		Transform platform = level.Platform.transform.Find("Platform");
		// Unpowered, keypad 5 leaves the platform at 0.
		level.Press("[5]", 150);
		Assert.Equal(0, platform.localPosition.y, 3);

		// Once powered, keypad 5, 8 and 2 send the platform to 2, 3 and 0, each wait long enough
		// for the travel.
		level.Platform.SendMessage("Power", true);
		level.Press("[5]", 150);
		Assert.Equal(2, platform.localPosition.y, 3);
		level.Press("[8]", 90);
		Assert.Equal(3, platform.localPosition.y, 3);
		level.Press("[2]", 200);
		Assert.Equal(0, platform.localPosition.y, 3);

		// At half speed a physics step runs every second frame only; the press still counts.
		level.Press("[-]", 1);
		level.Press("[5]", 300);
		Assert.Equal(2, platform.localPosition.y, 3);
	}
}

public class PathRules
{
	/// <summary>
	/// This returns the i-th CircleCollider2D in the order that GetComponents returns them on the
	/// mesh object.
	/// </summary>
	static Collider2D Node(PathMesh2DScript mesh, int i) { return mesh.GetComponents<CircleCollider2D>()[i]; }

	// The level's path mesh, entered at its open foot with the stick along the first path.
	static PathMesh2DScript EnteredAtTheFoot()
	{
		// The stick (-1, 1) at node 0 lies along the first path, so entry succeeds and the current
		// path is set.
		var mesh = Play.Start().PathMesh.GetComponent<PathMesh2DScript>();
		mesh.EnterPath(null, new Vector2(-1, 1), Node(mesh, 0));
		return mesh;
	}

	// A third, vertical path from the junction up to an open end.
	static PathNode2D AddLadderPath(PathMesh2DScript mesh)
	{
		// Index 3 follows the level's three nodes, and the path (1, 3) joins the junction to this
		// open top.
		var up = new PathNode2D(new Vector2(2, 4), "Up") { indexId = 3, open = true };
		mesh.pathNodes.Add(up);
		mesh.paths.Add(new Path2D(1, 3));
		return up;
	}

	[Fact]
	public void Entering_NeedsAnOpenNodeAndTheStickAlongAPath()
	{
		Level level = Play.Start();
		var mesh = level.PathMesh.GetComponent<PathMesh2DScript>();
		// A stick along no path at node 0 is refused, and node 1 is refused even with the stick
		// pointing left.
		Assert.Null(mesh.EnterPath(null, new Vector2(1, 0), Node(mesh, 0)));
		Assert.Null(mesh.EnterPath(null, new Vector2(-1, 0), Node(mesh, 1)));
		Assert.Same(mesh, mesh.EnterPath(null, new Vector2(-1, 1), Node(mesh, 0)));
		Assert.Same(mesh.paths[0], mesh.currentPath);
		Assert.Same(mesh.pathNodes[0], mesh.currentNodeA);
	}

	[Fact]
	public void AtAJunction_TheStickChoosesTheNextPath()
	{
		PathMesh2DScript mesh = EnteredAtTheFoot();
		PathNode2D foot = mesh.pathNodes[0], junction = mesh.pathNodes[1], top = mesh.pathNodes[2];

		AddLadderPath(mesh);
		// A zero stick picks nothing. Coming from the foot, left picks paths[1]. Coming from the
		// top, left is refused, while (1, -1) leads back along paths[0] with the junction as node
		// A.
		Assert.Null(mesh.ChoosePath(mesh, Vector2.zero, junction, foot));
		Assert.Same(mesh, mesh.ChoosePath(mesh, new Vector2(-1, 0), junction, foot));
		Assert.Same(mesh.paths[1], mesh.currentPath);
		Assert.Null(mesh.ChoosePath(mesh, new Vector2(-1, 0), junction, top));
		Assert.Same(mesh, mesh.ChoosePath(mesh, new Vector2(1, -1), junction, top));
		Assert.Same(mesh.paths[0], mesh.currentPath);
		Assert.Same(junction, mesh.currentNodeA);
	}

	[Fact]
	public void Leaving_NeedsAnOpenEndReachedAndTheStickPointingOut()
	{
		PathMesh2DScript mesh = EnteredAtTheFoot();
		PathNode2D foot = mesh.pathNodes[0], junction = mesh.pathNodes[1], top = mesh.pathNodes[2];
		mesh.ChoosePath(mesh, new Vector2(-1, 0), junction, foot);

		// A playerPos of 1 is short of the top, while 2 reaches it, and only a stick pointing out
		// of the open end (-1, 0) leaves.
		mesh.playerPos = 1;
		Assert.False(mesh.CheckExit(new Vector2(-1, 0), top, junction));
		mesh.playerPos = 2;
		Assert.True(mesh.CheckExit(new Vector2(-1, 0), top, junction));
		Assert.False(mesh.CheckExit(new Vector2(1, 0), top, junction));
		// The junction is not open, so no stick direction leaves there.
		Assert.False(mesh.CheckExit(new Vector2(-1, 1), junction, foot));

		PathNode2D up = AddLadderPath(mesh);
		mesh.ChoosePath(mesh, new Vector2(0, 1), junction, top);
		// On the ladder path, only an upward stick leaves at its open top.
		Assert.False(mesh.CheckExit(Vector2.zero, up, junction));
		Assert.True(mesh.CheckExit(new Vector2(0, 1), up, junction));
	}
}

public class GameManagerRules
{
	[Fact]
	public void Reset_NeedsTwoPressesInARow()
	{
		Level level = Play.Start();
		SpriteRenderer prompt = level.Camera.transform.Find("Reset").GetComponent<SpriteRenderer>();
		// The first r shows the prompt, and any other key clears it, so the count starts again.
		level.Press("r", 2);
		Assert.True(prompt.enabled);
		level.Press("d", 2);
		Assert.False(prompt.enabled);
		level.Press("r", 2);
		Assert.True(prompt.enabled);
		Assert.Null(SceneManager.requested);
		// Only a second r directly after the first requests scene "0".
		level.Press("r", 2);
		Assert.Equal("0", SceneManager.requested);
	}

	[Fact]
	public void SpeedKeysWhilePaused_ChangeTheSpeedAfterResuming()
	{
		Level level = Play.Start();
		// While paused, time scale stays 0 after [+], and the doubled speed applies only on
		// resuming.
		level.Press("escape", 2);
		level.Press("[+]", 2);
		Assert.Equal(0, Time.timeScale);
		level.Press("escape", 2);
		Assert.Equal(2, Time.timeScale);
	}
}
