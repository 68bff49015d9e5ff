/*
 * Reads the key script line by line, strips any comment, plays each valid step on the level and
 * prints one status line, then looks at the requested scene to rebuild the level or stop. Status
 * pulls its fields from the level's public objects and their components and empties the
 * played-sound list each time, so each line shows only the sounds since the previous one. Main
 * returns 0 at the script's end or on leaving the level, and 2 on a malformed line.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: builds the level and plays a key script (its argument, else stdin), one line
/// "&lt;keys&gt; &lt;frames&gt;" at a time, keys by Unity's names joined with '+', '-' for none,
/// '#' starting a comment; after each line it prints what the screen would show. It ends with the
/// script, or when the game asks for a scene other than this one; this scene asked again starts
/// the level over.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		TextReader script = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
		Level level = Level.Build();
		string line;
		while ((line = script.ReadLine()) != null)
		{
			int comment = line.IndexOf('#');
			// Null separators split on whitespace and empty entries are dropped: "d+e  30 # walk"
			// gives d+e and 30.
			string[] step = (comment < 0 ? line : line.Substring(0, comment)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (step.Length == 0) continue;
			// Exactly two tokens with an integer count, else exit 2; a negative count parses and
			// plays no frames.
			if (step.Length != 2 || !int.TryParse(step[1], out int frames))
			{
				Console.Error.WriteLine("not a step: " + line);
				return 2;
			}
			level.Play(step[0], frames);
			// Printed before the scene check, so the line that caused a request still shows it in
			// its scene field.
			Console.WriteLine(Status(level, step[0] + " " + frames));
			string scene = SceneManager.requested;
			// A request for "0" or for this level's name rebuilds it, and Build clears the
			// request; any other non-null request ends the run.
			if (scene == "0" || scene == SceneManager.sceneName)
			{
				Console.WriteLine("scene " + scene + " asked for: the level starts over");
				level = Level.Build();
			}
			else if (scene != null)
			{
				Console.WriteLine("scene " + scene + " asked for: the example ends");
				return 0;
			}
		}
		return 0;
	}

	static string F(float f) { return f.ToString("0.00"); }

	public static string Status(Level level, string step)
	{
		// Frame count since the last Build, which resets it to 0.
		var parts = new System.Collections.Generic.List<string> { "[" + Time.frameCount + "] " + step };
		GameObject p = level.Player;
		if (p == null) parts.Add("player gone");
		else
		{
			var state = p.GetComponent<PlayerState>();
			// A direction of 0 shows as facing right.
			parts.Add("player (" + F(p.transform.position.x) + ", " + F(p.transform.position.y) + ") " + (state.direction < 0 ? "<" : ">")
				+ " " + p.transform.Find("AnimText").GetComponent<TextMesh>().text
				+ " carry " + Or(p.transform.Find("ItemText").GetComponent<TextMesh>().text, "-")
				+ " hp " + F(state.currentHP));
		}
		parts.Add("light " + (level.Lights.GetComponent<LightController>().areOn ? "on" : "off"));
		parts.Add("bulbs " + string.Join(" ", level.Bulbs.Select(b =>
		{
			var bulb = b.GetComponent<BulbController>();
			GameObject socket = bulb.GetSocket();
			// A socketed bulb shows its socket's parent, such as LightSocket1; otherwise carried
			// if the player holds it, else its position.
			string where = socket != null ? socket.transform.parent.name
				: p != null && p.GetComponent<PlayerActions>().pickUp == b ? "carried"
				: "(" + F(b.transform.position.x) + ", " + F(b.transform.position.y) + ")";
			return b.name + " " + (bulb.isOn ? "lit" : "dark") + "@" + where;
		})));
		parts.Add("power " + string.Join(" ", level.ElectroSockets.Select(s => s.name + (s.GetComponent<ElectroSocketScript>().power ? "+" : "-"))));
		Transform cam = level.Camera.transform;
		// Max clamps a negative alpha to 0.
		parts.Add("camera (" + F(cam.position.x) + ", " + F(cam.position.y) + ") fade " + F(Mathf.Max(0, level.Camera.GetComponent<CameraControler>().fadeColor.a)));
		parts.Add("platform " + F(level.Platform.transform.Find("Platform").localPosition.y));
		parts.Add("trapdoor " + F(level.TrapDoor.transform.position.x));
		var door = level.Door.GetComponent<DoorScript>();
		parts.Add("enemy " + (level.Enemy != null ? "there" : "gone"));
		parts.Add("door " + (level.Door.GetComponent<SpriteRenderer>().sprite == door.openSprite ? "open" : "closed"));
		var manager = level.GameManager.GetComponent<GameManagerScript>();
		parts.Add("reset prompt " + (cam.Find("Reset").GetComponent<SpriteRenderer>().enabled ? "shown" : "hidden"));
		parts.Add("time " + Time.timeScale + (manager.gamePaused ? " paused" : ""));
		parts.Add("gui \"" + level.Gui.GetComponent<GUIManager>().derText.text + "\"");
		// Repeats of one name are grouped in first-seen order: Step1, Land, Step1 prints Step1x2
		// Land.
		parts.Add("sounds " + Or(string.Join(" ", AudioSource.played.GroupBy(n => n).Select(g => g.Count() > 1 ? g.Key + "x" + g.Count() : g.Key)), "-"));
		AudioSource.played.Clear();
		parts.Add("scene " + (SceneManager.requested ?? "-"));
		return string.Join(" | ", parts);
	}

	static string Or(string s, string none) { return string.IsNullOrEmpty(s) ? none : s; }
}
