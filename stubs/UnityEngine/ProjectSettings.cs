// Plain stand-in for the Unity engine, not Unity's code: reads the tags, layers and input axes of
// ProjectSettings/TagManager.asset and ProjectSettings/InputManager.asset, copied beside the build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	internal static class ProjectSettings
	{
		internal class Axis
		{
			public string[] Positive = new string[0];
			public string[] Negative = new string[0];
			public IEnumerable<string> Buttons { get { return Positive.Concat(Negative); } }
		}

		static readonly string[] builtInTags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };

		internal static readonly HashSet<string> Tags = new HashSet<string>(builtInTags);
		internal static readonly string[] Layers;
		internal static readonly Dictionary<string, Axis> Axes = new Dictionary<string, Axis>();

		static ProjectSettings()
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "ProjectSettings");
			var layers = new List<string>();
			string section = null;
			foreach (string line in File.ReadLines(Path.Combine(dir, "TagManager.asset")))
			{
				if (line.StartsWith("  ") && !line.StartsWith("  -") && line.TrimEnd().EndsWith(":")) section = line.Trim().TrimEnd(':');
				else if (line.StartsWith("  - ") || line == "  -")
				{
					string item = line.Length > 4 ? line.Substring(4).Trim() : "";
					if (section == "tags") Tags.Add(item);
					else if (section == "layers") layers.Add(item);
				}
			}
			Layers = layers.ToArray();

			var fields = new Dictionary<string, string>();
			foreach (string line in File.ReadLines(Path.Combine(dir, "InputManager.asset")).Append("    m_Name: "))
			{
				string[] kv = line.Trim().Split(new[] { ':' }, 2);
				if (kv.Length < 2) continue;
				if (kv[0] == "m_Name" && fields.ContainsKey("m_Name"))
				{
					Axes[fields["m_Name"]] = new Axis
					{
						Positive = Keys(fields, "positiveButton", "altPositiveButton"),
						Negative = Keys(fields, "negativeButton", "altNegativeButton")
					};
					fields.Clear();
				}
				fields[kv[0]] = kv[1].Trim();
			}
		}

		// The tag when TagManager.asset or Unity defines it; Unity's error otherwise.
		internal static string Tag(string tag)
		{
			if (!Tags.Contains(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
			return tag;
		}

		static string[] Keys(Dictionary<string, string> fields, params string[] names)
		{
			return names.Select(n => fields.TryGetValue(n, out string k) ? k : "").Where(k => k != "").ToArray();
		}
	}
}
