using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's scene is one for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the example's level as the key script does: build it, walk, press keys.
/// </summary>
public static class Play
{
	// The level built and run until its interaction cool-down has passed.
	public static Level Start()
	{
		Level level = Level.Build();
		level.Play("-", 15);
		return level;
	}

	public static float X(this GameObject g) { return g.transform.position.x; }

	// Walks with "a" or "d" until the player's x passes x, then lets go for a frame.
	public static void WalkTo(this Level level, float x)
	{
		string key = x > level.Player.X() ? "d" : "a";
		for (int i = 0; i < 2000 && (key == "d" ? level.Player.X() < x : level.Player.X() > x); i++)
			level.Step(key);
		level.Step();
	}

	// The key for one frame, as the key script holds it, then frames with none so that an action
	// animation can end.
	public static void Press(this Level level, string key, int wait = 60)
	{
		level.Play(key, 1);
		level.Play("-", wait);
	}

	// Walks to x and presses Interact there.
	public static void InteractAt(this Level level, float x)
	{
		level.WalkTo(x);
		level.Press("e");
	}

	public static string Anim(this Level level) { return level.Player.transform.Find("AnimText").GetComponent<TextMesh>().text; }
	public static T Get<T>(this Level level, string socket) { return level.Socket(socket).GetComponent<T>(); }

	// What the game printed while the action ran.
	public static string Output(Action action)
	{
		TextWriter before = Console.Out;
		var writer = new StringWriter();
		Console.SetOut(writer);
		try { action(); }
		finally { Console.SetOut(before); }
		return writer.ToString();
	}

	// Picks up what is in reach at x "from" and carries it to "to", pressing Interact there.
	public static void Carry(this Level level, float from, float to)
	{
		level.WalkTo(from);
		level.Press("e", 30);
		level.InteractAt(to);
	}

	// The main loop up to every bulb lit: first bulb seated, light on, G_OUT1 -> S_IN, second bulb
	// seated in the socket that S_IN's chain feeds.
	public static void LightEveryBulb(this Level level)
	{
		level.Carry(1.6f, 3.6f);
		level.Press("space", 5);
		level.Carry(7.2f, 8.5f);
		level.Carry(15.1f, 14.1f);
	}
}
