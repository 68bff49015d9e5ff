/*
 * Exercises the level's components in two ways: through editor messages sent by name with
 * SendMessage, as Unity's editor sends OnValidate and OnDrawGizmos, and through the public methods
 * other scripts call. Every test first calls Play.Start, then reads the level it returns or builds
 * extra objects beside it. Stair, shared by both classes, makes a Path by hand. The asserts read
 * what each call leaves behind: transforms, colliders, colours, line points and text.
 */
using System.Linq;
using PathMesh2D;
using UnityEngine;
using Xunit;

/// <summary>
/// The editor messages, sent to objects of the level as Unity's editor sends them.
/// </summary>
public class EditorMessageTests
{
	// A stair from (2, 0) to its end point, for Path's editor message and public calls.
	internal static GameObject Stair(Vector3 end)
	{
		var stair = new GameObject("Stair");
		stair.transform.position = new Vector3(2, 0, 0);
		stair.AddComponent<LineRenderer>();
		var endPoint = new GameObject("End");
		// Parented with worldPositionStays false, so the localPosition set next is measured from
		// the stair's origin at (2, 0).
		endPoint.transform.SetParent(stair.transform, false);
		endPoint.transform.localPosition = end;
		// Path is added after the LineRenderer, and the first test reads that line's second point
		// as the path's end in world space.
		var path = stair.AddComponent<Path>();
		path.endPoint = endPoint.transform;
		return stair;
	}

	[Fact]
	public void Path_SnapsItsEndToTheNearestDiagonalAndBuildsSteps()
	{
		Play.Start();
		GameObject stair = Stair(new Vector3(2.2f, 1.8f, 0));
		var path = stair.GetComponent<Path>();
		path.stepObject = Engine.Prefab("Step");
		path.updateSteps = true;
		// Sent twice: with updateSteps on, the second OnValidate must leave the steps as they
		// were, since exactly two are expected below.
		stair.SendMessage("OnValidate");
		stair.SendMessage("OnValidate");

		// The end keeps its length and is turned onto the 45° diagonal: |(2.2, 1.8)| = √8.08 ≈
		// 2.843, times cos 45° ≈ 0.707, gives about 2.010 for both x and y.
		float side = new Vector2(2.2f, 1.8f).magnitude * Mathf.Cos(45 * Mathf.Deg2Rad);
		Assert.Equal(side, path.endPoint.localPosition.x, 3);
		Assert.Equal(side, path.endPoint.localPosition.y, 3);
		// The line point is in world space: the stair's x of 2 plus the snapped 2.010 gives about
		// 4.010 on both sides.
		Assert.Equal(path.endPoint.position.x, stair.GetComponent<LineRenderer>().GetPosition(1).x, 3);
		Assert.Equal(2, stair.transform.Cast<Transform>().Count(t => t.name == "Step(Clone)"));
		// Every built step sits on the diagonal, with x equal to y in the stair's space.
		foreach (Transform step in stair.transform.Cast<Transform>().Where(t => t.name == "Step(Clone)"))
			Assert.Equal(step.localPosition.x, step.localPosition.y, 3);
	}

	[Fact]
	public void PathMesh_AddAssignAndRemovePaths()
	{
		Level level = Play.Start();
		var mesh = level.PathMesh.GetComponent<PathMesh2DScript>();
		// The level's mesh starts with two paths, so the one made from nodes 0 and 2 lands at
		// index 2.
		mesh.selectedNodes.AddRange(new[] { 0, 2 });
		mesh.AddPath();
		Assert.Equal(3, mesh.paths.Count);
		Assert.Equal(2, mesh.paths[2].nodeB);
		Assert.NotNull(level.PathMesh.transform.Find("3"));

		mesh.selectedNodes.Clear();
		// With nodes 1 then 0 selected, AssignPath is expected to make the first selected node the
		// nodeA of selected path 2.
		mesh.selectedNodes.AddRange(new[] { 1, 0 });
		mesh.selectedPaths.Add(2);
		mesh.AssignPath();
		Assert.Equal(1, mesh.paths[2].nodeA);
		mesh.RemovePath(mesh.paths[2]);
		Assert.Equal(2, mesh.paths.Count);
	}

	[Fact]
	public void PathMesh_KeepsOneTriggerCirclePerNodeAtTheNode()
	{
		Level level = Play.Start();
		var mesh = level.PathMesh.GetComponent<PathMesh2DScript>();
		// A spare circle added beforehand checks that UpdateColliders also removes circles beyond
		// the node count.
		level.PathMesh.AddComponent<CircleCollider2D>();
		// Nodes 1 and 2 are copied out before RemoveRange so they can be put back; one of the
		// three nodes is left after the cut.
		PathNode2D[] removed = mesh.pathNodes.Skip(1).ToArray();
		mesh.pathNodes.RemoveRange(1, 2);
		mesh.UpdateColliders();
		Assert.Single(level.PathMesh.GetComponents<CircleCollider2D>());

		mesh.pathNodes.AddRange(removed);
		mesh.UpdateColliders();
		CircleCollider2D[] circles = level.PathMesh.GetComponents<CircleCollider2D>();
		Assert.Equal(3, circles.Length);
		// Circle i belongs to node i: its offset is that node's position, and it is a trigger.
		for (int i = 0; i < 3; i++)
		{
			Assert.Equal(mesh.pathNodes[i].position, circles[i].offset);
			Assert.True(circles[i].isTrigger);
		}
		mesh.ReBuildColliders();
		Assert.Equal(mesh.pathNodes.Select(n => n.position), level.PathMesh.GetComponents<CircleCollider2D>().Select(c => c.offset));
	}

	[Fact]
	public void ElectroSocket_LabelsItsTextWithItsMode()
	{
		Level level = Play.Start();
		foreach (GameObject socket in level.ElectroSockets)
		{
			socket.SendMessage("OnValidate");
			Assert.Equal(socket.GetComponent<ElectroSocketScript>().socketMode.ToString(), socket.transform.Find("Text").GetComponent<TextMesh>().text);
		}
	}

	[Fact]
	public void BasicPlatform_KeepsItsPointsAboveTheirParent()
	{
		Level level = Play.Start();
		Transform point = level.Platform.transform.Find("Points").GetChild(1);
		// Point 1 is moved to (1, 1); OnDrawGizmos is expected to set it straight above its parent
		// at the same distance, √2 ≈ 1.414 on y and 0 on x.
		point.localPosition = new Vector3(1, 1, 0);
		level.Platform.SendMessage("OnDrawGizmos");
		Assert.Equal(new Vector3(0, Mathf.Sqrt(2), 0), point.localPosition);
	}

	[Fact]
	public void ElectroCable_ColoursItsPlugsAndSizesItsSegments()
	{
		Level level = Play.Start();
		GameObject cable = level.Cable(2);
		var c = cable.GetComponent<ElectroCable>();
		c.cableColorOff = Color.blue;
		// One OnValidate carries cableColorOff to the plug and every segment, hides the segments'
		// sprites and sizes them from width and collRatio.
		cable.SendMessage("OnValidate");
		Assert.Equal(Color.blue, cable.transform.Find("PlugA").GetComponent<SpriteRenderer>().color);
		foreach (Transform segment in cable.transform.Find("Cable"))
		{
			Assert.Equal(Color.blue, segment.GetComponent<SpriteRenderer>().color);
			Assert.False(segment.GetComponent<SpriteRenderer>().enabled);
			Assert.Equal(c.width * c.collRatio, segment.localScale.y, 4);
		}
		Assert.Equal(c.width, cable.GetComponent<LineRenderer>().widthMultiplier);
	}

	[Fact]
	public void SmallCable_DrawsALineThroughItsChildren()
	{
		Play.Start();
		var cable = new GameObject("SmallCable");
		LineRenderer line = cable.AddComponent<LineRenderer>();
		cable.AddComponent<SmallCableScript>();
		// Three children of a cable at the origin, the third moved to (4, 1); the line gets one
		// point per child, in order.
		for (int i = 0; i < 3; i++)
			new GameObject("Point" + i).transform.SetParent(cable.transform, false);
		cable.transform.GetChild(2).localPosition = new Vector3(4, 1, 0);
		cable.SendMessage("OnDrawGizmos");
		Assert.Equal(3, line.positionCount);
		Assert.Equal(new Vector3(4, 1, 0), line.GetPosition(2));
	}

	[Fact]
	public void ShowPolyColliderAndLadder_ColourAsWritten()
	{
		Level level = Play.Start();
		var poly = new GameObject("Poly");
		poly.AddComponent<PolygonCollider2D>();
		poly.AddComponent<ShowPolyCollider>().showPolyCollider = true;
		poly.SendMessage("OnDrawGizmos");
		// Gizmos.color is static, so the colour set during OnDrawGizmos can still be read
		// afterwards: yellow at 0.1 alpha.
		Assert.Equal(new Color(1, 1, 0, 0.1f), Gizmos.color);

		level.Ladder.GetComponent<SpriteRenderer>().color = Color.red;
		// OnValidate overwrites the red set above with the script's inactive colour.
		level.Ladder.SendMessage("OnValidate");
		Assert.Equal(level.Ladder.GetComponent<LadderScript>().inactive, level.Ladder.GetComponent<SpriteRenderer>().color);
	}
}

/// <summary>
/// The public calls, on objects of the level as a caller makes them.
/// </summary>
public class PublicCallTests
{
	class StairAgent : MonoBehaviour
	{
		public bool onStairWay;
		void OnStairWay() { onStairWay = true; }
	}

	[Fact]
	public void Path_DirectionLengthAndNodeCollision()
	{
		Level level = Play.Start();
		var path = EditorMessageTests.Stair(new Vector3(3, 4, 0)).GetComponent<Path>();
		var agent = new GameObject("Agent");
		agent.AddComponent<Rigidbody2D>();
		var script = agent.AddComponent<StairAgent>();
		// One frame with s held before the calls; the stair runs from (2, 0) by (3, 4).
		level.Step("s");

		// (3, 4) is a 3-4-5 triangle: direction (0.6, 0.8), length 5.
		Assert.Equal(new Vector2(0.6f, 0.8f), path.GetDirection());
		Assert.Equal(5, path.GetLength(), 4);
		// A true first argument sends nothing; false sends OnStairWay, zeroes gravity and moves
		// the agent to the far end, (2, 0) + (3, 4) = (5, 4).
		path.OnNodeCollision(true, agent);
		Assert.False(script.onStairWay);
		path.OnNodeCollision(false, agent);
		Assert.True(script.onStairWay);
		Assert.Equal(0, agent.GetComponent<Rigidbody2D>().gravityScale);
		Assert.Equal(new Vector3(5, 4, 0), agent.transform.position);
	}

	[Fact]
	public void InputManager_ReadsDirectionsFromKeysAndStick()
	{
		Level level = Play.Start();
		var input = new GameObject("Input").AddComponent<InputManager>();
		level.Step("d", "w");
		Assert.True(input.Right() && input.Up());
		Assert.False(input.Left() || input.Down());
		// Each Step holds only the keys it names, so d and w no longer count once left is held.
		level.Step("left");
		Assert.True(input.Left());
		Assert.False(input.Right() || input.Up() || input.Down());
	}

	[Fact]
	public void Timer_TicksTrueOnceItsTimeHasPassed()
	{
		Play.Start();
		// The first two ticks are false and the third true; once true, it stays true without a
		// restart.
		var timer = new Timer(0.04f);
		Assert.False(timer.Tick());
		Assert.False(timer.Tick());
		Assert.True(timer.Tick());
		Assert.True(timer.Tick());
	}

	[Fact]
	public void PlayerShine_GrowsToItsMaximumAndShrinksBack()
	{
		Level level = Play.Start();
		level.Play("-", 70);
		var state = level.Player.GetComponent<PlayerState>();
		Assert.Equal(state.maxShineSize.x, state.shine.localScale.x, 3);

		// calls counts the first ShineEffectDown made in the loop condition; the cap of 200 turns
		// a shine that never shrinks into a failed range check rather than an endless loop.
		int calls = 1;
		while (!state.ShineEffectDown() && calls < 200) calls++;
		Assert.InRange(calls, 30, 199);
		Assert.Equal(state.minShineSize.x, state.shine.localScale.x, 3);
	}

	[Fact]
	public void Bulb_CastsItsRaysWhileLit()
	{
		Level level = Play.Start();
		var bulb = level.Bulbs[0].GetComponent<BulbController>();
		bulb.allowRaycast = true;
		bulb.TurnOn();
		string output = Play.Output(() => level.Play("-", 3));
		// Three lit frames of raycasting must print nothing, as the stub's Debug.Log writes each
		// message as a console line.
		Assert.Equal("", output);
		Assert.True(bulb.isOn);
		Assert.True(bulb.transform.Find("Shine").gameObject.activeSelf);
	}

	[Fact]
	public void GUIManager_ShowsItsTextString()
	{
		Level level = Play.Start();
		level.Gui.GetComponent<GUIManager>().textString = "Level 1";
		level.Step();
		Assert.Equal("Level 1", level.Gui.GetComponent<GUIManager>().derText.text);
	}
}
