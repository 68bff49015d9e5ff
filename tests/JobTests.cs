/*
 * Plays the example level frame by frame and checks one behaviour per test: walking, carrying,
 * sockets and power, platforms, ladder and stairs, winning, pausing, reset, health, camera and
 * cable sounds. All tests except ResetReloads start with Play.Start. Play and Press take a key
 * name and a frame count, in the same form as the key script lines that ResetReloads hands to
 * Program.Main. Console text is caught with Play.Output. Sounds are checked by clip name in the
 * static AudioSource.played list, which some tests clear first so that only later sounds count.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// One short test for each job of the level, played through the example's level as the key
/// script plays it.
/// </summary>
public class JobTests
{
	[Fact]
	public void LevelStart()
	{
		Level level = null;
		// level is assigned inside the lambda so the whole start, console text included, is caught
		// and searched for exceptions.
		string output = Play.Output(() => level = Play.Start());

		Assert.DoesNotContain("Exception", output);
		var manager = level.GameManager.GetComponent<GameManagerScript>();
		// Cable i takes the manager's colour i and layer Cable{i + 1}: the first cable, index 0,
		// is on Cable1.
		for (int i = 0; i < level.Cables.Count; i++)
		{
			GameObject cable = level.Cables[i];
			Assert.Equal(manager.cableOff[i], cable.GetComponent<ElectroCable>().cableColorOff);
			Assert.Equal(LayerMask.NameToLayer("Cable" + (i + 1)), cable.transform.Find("Cable").gameObject.layer);
			Assert.Equal(LayerMask.NameToLayer("Prop_Play"), cable.transform.Find("PlugB").gameObject.layer);
		}
		Assert.True(manager.foreGround.activeSelf);
		// The camera starts on the player's x and is fully faded in, with alpha at or below 0.
		Assert.Equal(level.Player.X(), level.Camera.X(), 2);
		Assert.True(level.Camera.GetComponent<CameraControler>().fadeColor.a <= 0);
	}

	[Fact]
	public void WalkAndTurn()
	{
		Level level = Play.Start();
		Transform carry = level.Player.transform.Find("CarryOffset");
		// 40 frames to the right take the player from 0 to about 2, 0.05 a frame; the 20 frames
		// left below bring it back to about 1 at the same pace.
		level.Play("d", 40);
		Assert.Equal(2, level.Player.X(), 1);
		Assert.Equal("Walk", level.Anim());
		// flipX is true while facing right and false while facing left.
		Assert.True(level.Player.GetComponent<SpriteRenderer>().flipX);
		Assert.Contains(AudioSource.played, clip => clip.StartsWith("Step"));

		level.Play("a", 20);
		Assert.Equal(1, level.Player.X(), 1);
		Assert.False(level.Player.GetComponent<SpriteRenderer>().flipX);
		Assert.Equal(-1, level.Player.GetComponent<PlayerState>().direction);
		// Facing left mirrors both offsets to negative x and turns the carry offset to 160° about
		// z.
		Assert.True(carry.localPosition.x < 0 && level.Player.transform.Find("PlaceOffset").localPosition.x < 0);
		Assert.Equal(160, carry.localEulerAngles.z, 1);
		level.Play("-", 2);
		Assert.Equal("Idle", level.Anim());
	}

	[Fact]
	public void Fall()
	{
		Level level = Play.Start();
		// Raised to y = 3, the player is in the air and falling within three frames.
		level.Player.transform.position = new Vector3(0, 3, 0);
		level.Play("-", 3);

		Assert.Equal(PlayerState.Local.inAir, level.Player.GetComponent<PlayerState>().local);
		Assert.Equal("Fall", level.Anim());
	}

	[Fact]
	public void PickUpCarryDrop()
	{
		Level level = Play.Start();
		GameObject bulb = level.Bulbs[0];
		// The first bulb stands at x = 1.6; ten frames there light its highlight.
		level.WalkTo(1.6f);
		level.Play("-", 10);
		Assert.True(bulb.transform.Find("Highlight").GetComponent<SpriteRenderer>().color.a > 0);

		// Interact picks the bulb up and freezes the player during the pickup animation; 60 more
		// frames end in IdleCarry and unfreeze it.
		level.Press("e", 5);
		var actions = level.Player.GetComponent<PlayerActions>();
		Assert.Same(bulb, actions.pickUp);
		Assert.Equal("Pickup", level.Anim());
		Assert.True(level.Player.GetComponent<PlayerState>().frozen);
		level.Play("-", 60);
		Assert.Equal("IdleCarry", level.Anim());
		Assert.False(level.Player.GetComponent<PlayerState>().frozen);

		level.Play("d", 10);
		// While carried, the bulb keeps its x at CarryOffset plus bulbOffset; once dropped, it
		// goes to PlaceOffset's x.
		Vector3 carry = level.Player.transform.Find("CarryOffset").position + actions.bulbOffset;
		Assert.Equal(carry.x, bulb.X(), 2);
		level.Press("e", 5);
		Assert.Null(actions.pickUp);
		Assert.Equal(level.Player.transform.Find("PlaceOffset").position.x, bulb.X(), 2);
		Assert.Equal("Drop", level.Anim());
	}

	[Fact]
	public void BulbInAndOutOfLightSocket()
	{
		Level level = Play.Start();
		// Space first switches the global light on, so the bulb is lit once it sits in the socket.
		level.Press("space", 5);
		GameObject bulb = level.Bulbs[0];
		level.Carry(1.6f, 3.6f);

		Assert.Same(bulb, level.LightSockets[0].GetComponent<LightSocketScript>().bulbInside);
		Assert.True(bulb.GetComponent<BulbController>().isOn);
		Assert.Contains("BulbIn", AudioSource.played);

		// Walking on to x = 5 and interacting at 4.5 takes the bulb back out: it goes dark and the
		// player carries it again.
		level.WalkTo(5);
		level.InteractAt(4.5f);
		Assert.Null(level.LightSockets[0].GetComponent<LightSocketScript>().bulbInside);
		Assert.False(bulb.GetComponent<BulbController>().isOn);
		Assert.Same(bulb, level.Player.GetComponent<PlayerActions>().pickUp);
	}

	[Fact]
	public void GlobalLightSwitch()
	{
		Level level = Play.Start();
		// Without space, the bulb sits in its socket unlit, the player's spotlight is on and the
		// camera's second audio source is off.
		level.Carry(1.6f, 3.6f);
		Transform spotlight = level.Player.transform.Find("Spotlight");
		Assert.True(spotlight.gameObject.activeSelf);
		Assert.False(level.Camera.GetComponents<AudioSource>()[1].enabled);

		// Each Press of space flips the global light once, even when held for two frames: on, then
		// off again.
		level.Press("space", 2);
		Assert.True(level.Bulbs[0].GetComponent<BulbController>().isOn);
		Assert.True(level.Get<ElectroSocketScript>("G_OUT1").power);
		Assert.False(spotlight.gameObject.activeSelf);
		Assert.True(level.Camera.GetComponents<AudioSource>()[1].enabled);

		level.Press("space", 2);
		Assert.False(level.Bulbs[0].GetComponent<BulbController>().isOn);
		Assert.False(level.Get<ElectroSocketScript>("G_OUT1").power);
		Assert.True(spotlight.gameObject.activeSelf);
	}

	[Fact]
	public void Flicker()
	{
		Level level = Play.Start();
		string output = Play.Output(() =>
		{
			for (int i = 0; i < 5; i++) level.Press("space", 2);
			level.Step();
		});

		Assert.Contains("Flicker", output);
		Assert.Null(GameObject.Find("Enemy"));
		// Compared with == rather than Assert.Null, because Unity's Object overloads == so a
		// destroyed object equals null, while Assert.Null checks only the reference.
		Assert.True(level.Enemy == null);
	}

	[Fact]
	public void PlugCableInAndOut()
	{
		Level level = Play.Start();
		level.Press("space", 5);
		GameObject plug = level.Cable(1).transform.Find("PlugB").gameObject;
		// Cable 1's PlugB is carried from x = 7.2 to 8.5, into S_IN.
		level.Carry(7.2f, 8.5f);

		var sIn = level.Get<ElectroSocketScript>("S_IN");
		Assert.Contains("PlugIn", AudioSource.played);
		Assert.Same(plug, sIn.plugInside);
		// Plugging in links both ends, with S_IN taking G_OUT1 as its source and G_OUT1 taking
		// S_IN as its receiver, and power runs on to S_OUT and O_IN_Light.
		Assert.Same(level.Socket("G_OUT1"), sIn.energySource);
		Assert.Same(level.Socket("S_IN"), level.Get<ElectroSocketScript>("G_OUT1").energyReciever);
		Assert.True(sIn.power && level.Get<ElectroSocketScript>("S_OUT").power && level.Get<ElectroSocketScript>("O_IN_Light").power);
		Assert.Equal(Color.yellow, plug.GetComponent<SpriteRenderer>().color);

		// After walking to x = 10 and back, pulling the plug clears both links and the power down
		// the chain, and leaves the plug carried.
		level.WalkTo(10);
		level.WalkTo(8.5f);
		level.Press("e", 5);
		Assert.Null(sIn.plugInside);
		Assert.Null(sIn.energySource);
		Assert.Null(level.Get<ElectroSocketScript>("G_OUT1").energyReciever);
		Assert.False(sIn.power || level.Get<ElectroSocketScript>("S_OUT").power || level.Get<ElectroSocketScript>("O_IN_Light").power);
		Assert.Same(plug, level.Player.GetComponent<PlayerActions>().pickUp);
		Assert.Equal("PlugOut", level.Anim());
	}

	[Fact]
	public void PoweredPlatform()
	{
		Level level = Play.Start();
		Transform platform = level.Platform.transform.Find("Platform");
		level.Press("space", 5);
		level.Carry(16.7f, 18);
		// 120 powered frames lift the platform 2 units in local y.
		level.Play("-", 120);

		Assert.Equal(2, platform.localPosition.y, 3);
		Assert.Equal("PlatformOn", platform.GetComponent<SpriteRenderer>().sprite.name);
		Assert.Contains("PlatformUp", AudioSource.played);

		// Cleared so that only the way down is heard; the second space cuts the power, and the
		// platform returns to 0 within 150 frames.
		AudioSource.played.Clear();
		level.Press("space", 150);
		Assert.Equal(0, platform.localPosition.y, 3);
		Assert.Equal("PlatformOff", platform.GetComponent<SpriteRenderer>().sprite.name);
		Assert.Contains("PlatformDown", AudioSource.played);
		Assert.Contains("PlatformHalt", AudioSource.played);
	}

	[Fact]
	public void TrapDoorSlides()
	{
		Level level = Play.Start();
		level.Press("space", 5);
		// The same power run to x = 19.5 slides the trap door to x = 29, and cutting it slides the
		// door back to 28.
		level.Carry(16.7f, 19.5f);
		level.Play("-", 150);
		Assert.Equal(29, level.TrapDoor.X(), 3);
		Assert.Equal("PlatformOn", level.TrapDoor.GetComponent<SpriteRenderer>().sprite.name);

		level.Press("space", 150);
		Assert.Equal(28, level.TrapDoor.X(), 3);
	}

	[Fact]
	public void LadderClimb()
	{
		Level level = Play.Start();
		// The bulb is picked up first, so the climb is made while carrying it.
		level.WalkTo(1.6f);
		level.Press("e", 30);
		level.WalkTo(-3.8f);
		level.Play("w", 30);
		var state = level.Player.GetComponent<PlayerState>();
		int player = LayerMask.NameToLayer("Player"), ground = LayerMask.NameToLayer("Ground");

		Assert.Equal(PlayerState.Motion.climb, state.motion);
		Assert.Equal(RigidbodyType2D.Kinematic, level.Player.GetComponent<Rigidbody2D>().bodyType);
		Assert.True(Physics2D.GetIgnoreLayerCollision(player, ground));
		Assert.Equal(Color.yellow, level.Ladder.GetComponent<SpriteRenderer>().color);
		// 0.45 is the ground height that the stair test also subtracts; the climb must lift the
		// player more than 0.5 beyond it.
		Assert.True(level.Player.transform.position.y > 0.45f + 0.5f);

		// Interact held for several frames stops the climb only, and keeps the bulb carried.
		level.Play("e", 5);
		Assert.Same(level.Bulbs[0], level.Player.GetComponent<PlayerActions>().pickUp);
		Assert.Equal(PlayerState.Motion.walk, state.motion);
		Assert.Equal(RigidbodyType2D.Dynamic, level.Player.GetComponent<Rigidbody2D>().bodyType);
		Assert.False(Physics2D.GetIgnoreLayerCollision(player, ground));
		Assert.Equal(level.Ladder.GetComponent<LadderScript>().inactive, level.Ladder.GetComponent<SpriteRenderer>().color);
	}

	[Fact]
	public void StairsOfThePathMesh()
	{
		Level level = Play.Start();
		var mesh = level.PathMesh.GetComponent<PathMesh2DScript>();
		var state = level.Player.GetComponent<PlayerState>();
		// Reaching x = -5.9 puts the player on the path mesh, with gravity 0 and a trigger
		// collider while on it.
		level.WalkTo(-5.9f);
		Assert.Same(mesh, state.path);
		Assert.Equal(0, level.Player.GetComponent<Rigidbody2D>().gravityScale);
		Assert.True(level.Player.GetComponent<BoxCollider2D>().isTrigger);

		level.WalkTo(-7);
		// On the stair, y − 0.45 = −(x + 6); at x = −7 the player stands at y ≈ 1.45.
		Assert.Equal(-(level.Player.X() + 6), level.Player.transform.position.y - 0.45f, 3);
		// 50 frames further left cross a junction, logged as Junction >>> Top, onto paths[1].
		Assert.Contains("Junction >>> Top", Play.Output(() => level.Play("a", 50)));
		Assert.Same(mesh.paths[1], mesh.currentPath);

		// 80 more frames take the player off the mesh at x = -10, with gravity and a solid
		// collider back.
		level.Play("a", 80);
		Assert.Null(state.path);
		Assert.Equal(1, level.Player.GetComponent<Rigidbody2D>().gravityScale);
		Assert.False(level.Player.GetComponent<BoxCollider2D>().isTrigger);
		Assert.Equal(-10, level.Player.X(), 3);
	}

	[Fact]
	public void WinOpensTheDoor()
	{
		Level level = Play.Start();
		// After every bulb is lit and Win is printed, the camera is expected at the door, x = 25,
		// and back on the player 150 frames later.
		string output = Play.Output(() => level.LightEveryBulb());
		Assert.Contains("Win", output);
		level.Play("-", 60);
		Assert.Equal(25, level.Camera.X(), 0);
		Assert.Equal("DoorOpen", level.Door.GetComponent<SpriteRenderer>().sprite.name);
		level.Play("-", 150);
		Assert.Equal(level.Player.X(), level.Camera.X(), 0);

		level.WalkTo(24.5f);
		output = Play.Output(() => level.Press("e", 10));
		// Holding interact at the door for ten frames must print LOAD exactly once and leave the
		// next scene as the request.
		Assert.Single(output.Split('\n'), line => line == "LOAD");
		Assert.Equal(Level.NextScene, SceneManager.requested);
	}

	[Fact]
	public void PauseAndGameSpeed()
	{
		Level level = Play.Start();
		// While paused, 20 frames of d leave the player at its start, x = 0.
		level.Press("escape", 2);
		Assert.Equal(0, Time.timeScale);
		level.Play("d", 20);
		Assert.Equal(0, level.Player.X());

		level.Press("escape", 2);
		Assert.Equal(1, Time.timeScale);
		// [+] doubles the scale and [-] halves it: 1 → 2, then 2 → 1 → 0.5; enter sets it back to
		// 1.
		level.Press("[+]", 1);
		Assert.Equal(2, Time.timeScale);
		level.Press("[-]", 1);
		level.Press("[-]", 1);
		Assert.Equal(0.5f, Time.timeScale);
		level.Press("enter", 1);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void ResetReloads()
	{
		// The key script, one key and frame count per line, goes to a temporary file that
		// Program.Main gets as its argument.
		string script = System.IO.Path.GetTempFileName();
		File.WriteAllLines(script, new[] { "d 20", "r 1", "- 1", "d 1", "r 1", "- 1", "r 1", "- 3" });
		string output = Play.Output(() => Program.Main(new[] { script }));
		File.Delete(script);
		string[] lines = output.Split('\n');

		// Three r presses give exactly one starts-over line; the last bracketed line names scene
		// 0, the player is back at x = 0 and no scene request is left.
		Assert.Equal(1, lines.Count(l => l.Contains("level starts over")));
		Assert.Contains("scene 0", lines.Last(l => l.StartsWith("[")));
		Assert.Equal(0, GameObject.Find("Player").X());
		Assert.Null(SceneManager.requested);
	}

	[Fact]
	public void Health()
	{
		Level level = Play.Start();
		var state = level.Player.GetComponent<PlayerState>();
		// With HP set to a single defaultDamage, the player is expected to be gone within two
		// frames at x = -1.5, with YOU DIED shown in red.
		state.currentHP = state.defaultDamage;
		level.WalkTo(-1.5f);
		level.Play("-", 2);

		Assert.Null(GameObject.Find("Player"));
		Assert.Equal("YOU DIED", level.Gui.GetComponent<GUIManager>().derText.text);
		Assert.Equal(Color.red, level.Gui.GetComponent<GUIManager>().derText.color);
	}

	[Fact]
	public void CameraFollowsAndFades()
	{
		Level level = Play.Start();
		Transform hills = GameObject.Find("Hills").transform;
		// The hills' first sprite is tinted to 0.2 + 0.6 × 0.8 = 0.68 in red.
		Assert.Equal(0.2f + 0.6f * 0.8f, hills.GetChild(0).GetComponent<SpriteRenderer>().color.r, 3);

		level.Play("d", 20);
		// The camera trails the player by more than 0.3, and the layers scroll at 0.4 and 0.8 of
		// its x: at camera x = 5, the hills sit at 2 and the mountains at 4.
		float lag = level.Player.X() - level.Camera.X();
		Assert.True(lag > 0.3f);
		Assert.Equal(0.4f * level.Camera.X(), hills.position.x, 3);
		Assert.Equal(0.8f * level.Camera.X(), GameObject.Find("Mountains").transform.position.x, 3);
		level.Play("-", 120);
		Assert.Equal(level.Player.X(), level.Camera.X(), 2);

		var cam = level.Camera.GetComponent<CameraControler>();
		float faded = cam.fadeColor.a;
		// One FadeOut call raises the fade alpha by exactly fadeSpeed.
		cam.FadeOut();
		Assert.Equal(faded + cam.fadeSpeed, cam.fadeColor.a, 3);
	}

	[Fact]
	public void CableSounds()
	{
		Level level = Play.Start();
		Transform segment = level.Cable(1).transform.Find("Cable").GetChild(0);
		// A segment dropped from (22.7, 0.7) at speed 6 downward must play exactly one
		// CableLanding within three frames.
		segment.position = new Vector3(22.7f, 0.7f, 0);
		AudioSource.played.Clear();
		segment.GetComponent<Rigidbody2D>().velocity = new Vector2(0, -6);
		level.Play("-", 3);
		Assert.Equal(new[] { "CableLanding" }, AudioSource.played.ToArray());
		segment.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		// After 61 still frames, a sideways speed of 0.9 plays DragRight.
		level.Play("-", 61);
		segment.GetComponent<Rigidbody2D>().velocity = new Vector2(0.9f, 0);
		level.Play("-", 2);
		Assert.Contains("DragRight", AudioSource.played);

		// With threshold 0.5, a segment set at y = 0 plays CableDrag once through an AudioSource
		// it gains, and moved to y = 2 it loses that source within two frames, at both x = 8 and x
		// = 9.
		var sound = segment.gameObject.AddComponent<CableSound>();
		sound.dragTreshold = 0.5f;
		sound.dragSound = new AudioClip { name = "CableDrag" };
		foreach (float x in new[] { 8f, 9f })
		{
			AudioSource.played.Clear();
			segment.position = new Vector3(x, 0, 0);
			level.Play("-", 5);
			Assert.Equal(new[] { "CableDrag" }, AudioSource.played.ToArray());
			Assert.NotNull(segment.GetComponent<AudioSource>());
			segment.position = new Vector3(x, 2, 0);
			level.Play("-", 2);
			Assert.Null(segment.GetComponent<AudioSource>());
			// The second hit at half speed: a physics step only every second frame.
			level.Play("[-]", 1);
		}
	}

	[Fact]
	public void PlugFacingAndCableWiring()
	{
		Level level = Play.Start();
		GameObject cable = level.Cable(1);
		GameObject plugA = cable.transform.Find("PlugA").gameObject, plugB = cable.transform.Find("PlugB").gameObject;
		// At start, both plugs' distance joints take the plug-to-plug distance.
		float length = (plugA.transform.position - plugB.transform.position).magnitude;
		Assert.Equal(length, plugA.GetComponent<DistanceJoint2D>().distance, 3);
		Assert.Equal(length, plugB.GetComponent<DistanceJoint2D>().distance, 3);
		LineRenderer line = cable.GetComponent<LineRenderer>();
		// The line runs plugA, then the segments, then plugB: point 2 holds segment 1, one slot
		// after plugA, and point 4 is plugB.
		Assert.Equal(plugA.X(), line.GetPosition(0).x, 3);
		Assert.Equal(cable.transform.Find("Cable").GetChild(1).position.x, line.GetPosition(2).x, 3);
		Assert.Equal(plugB.X(), line.GetPosition(4).x, 3);

		level.WalkTo(7.2f);
		// Interacting at x = 7.2 ties the player to plugA with a distance joint as long as the
		// cable's length.
		level.Press("e", 30);
		DistanceJoint2D tie = level.Player.GetComponent<DistanceJoint2D>();
		Assert.True(tie.enabled);
		Assert.Same(plugA.GetComponent<Rigidbody2D>(), tie.connectedBody);
		Assert.Equal(cable.GetComponent<ElectroCable>().length, tie.distance);

		level.Play("a", 30);
		level.Press("e", 5);
		// PlugB at x = 3 takes anim state 1 with its box offset to the left; at x = 9 it takes
		// state 0 with its circle offset to the right.
		plugB.transform.position = new Vector3(3, 0.2f, 0);
		level.Play("-", 2);
		Assert.Equal(1, plugB.GetComponent<ElectroPlugController>().GetAnimState());
		Assert.Equal(new Vector2(-0.5f, 0), plugB.GetComponent<BoxCollider2D>().offset);
		plugB.transform.position = new Vector3(9, 0.2f, 0);
		level.Play("-", 2);
		Assert.Equal(0, plugB.GetComponent<ElectroPlugController>().GetAnimState());
		Assert.Equal(new Vector2(0.5f, 0), plugB.GetComponent<CircleCollider2D>().offset);
	}
}
