// Plain stand-in for the Unity engine, not Unity's code: keys held by the host each frame, read
// through the axes and buttons of ProjectSettings/InputManager.asset without smoothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Only these keys exist, numbered from 0 in the order written; Unity's KeyCode has many more
	/// keys and other numbers, such as 97 for A.
	/// </summary>
	public enum KeyCode { A, D, S, W, Keypad2, Keypad5, Keypad8, KeypadPlus, KeypadMinus, KeypadEnter }

	public static class Input
	{
		static HashSet<string> held = new HashSet<string>();
		static HashSet<string> before = new HashSet<string>();

		// For the host: the keys held during the coming frame, by Unity's key names ("a", "space", "[+]").
		public static void SetKeys(IEnumerable<string> keys) { held = new HashSet<string>(keys); }

		internal static void EndFrame() { before = new HashSet<string>(held); }
		internal static void Reset() { held.Clear(); before.Clear(); }

		static string KeyName(KeyCode key)
		{
			switch (key)
			{
				case KeyCode.KeypadPlus: return "[+]";
				case KeyCode.KeypadMinus: return "[-]";
				case KeyCode.KeypadEnter: return "enter";
			}
			string n = key.ToString();
			return n.StartsWith("Keypad") ? "[" + n.Substring(6) + "]" : n.ToLowerInvariant();
		}

		static bool Down(string k) { return held.Contains(k) && !before.Contains(k); }
		static bool Up(string k) { return !held.Contains(k) && before.Contains(k); }

		public static bool GetKeyDown(KeyCode key) { return Down(KeyName(key)); }
		public static bool anyKeyDown { get { return held.Any(Down); } }

		static ProjectSettings.Axis Axis(string name)
		{
			if (!ProjectSettings.Axes.TryGetValue(name, out ProjectSettings.Axis axis))
				throw new ArgumentException("Input Axis " + name + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
			return axis;
		}

		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
		public static float GetAxisRaw(string axisName)
		{
			ProjectSettings.Axis a = Axis(axisName);
			return (a.Positive.Any(held.Contains) ? 1 : 0) - (a.Negative.Any(held.Contains) ? 1 : 0);
		}

		public static bool GetButton(string buttonName) { return Axis(buttonName).Buttons.Any(held.Contains); }
		public static bool GetButtonDown(string buttonName) { return Axis(buttonName).Buttons.Any(Down); }
		public static bool GetButtonUp(string buttonName) { return Axis(buttonName).Buttons.Any(Up); }
	}
}
