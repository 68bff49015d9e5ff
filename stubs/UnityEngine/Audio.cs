// Plain stand-in for the Unity engine, not Unity's code and no audio: a source remembers what it
// plays so that the host can show it; clips are blank placeholders with a name and a length.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length = 1;
	}

	public class AudioSource : Behaviour
	{
		// Every clip that any source started, by name, in order; the host reads and clears it.
		public static readonly List<string> played = new List<string>();

		public AudioClip clip;
		public float volume = 1;
		float busyUntil = -1;

		public bool isPlaying { get { return Time.realtimeSinceStartup < busyUntil; } }

		public void Play()
		{
			if (clip == null) return;
			played.Add(clip.name);
			busyUntil = Time.realtimeSinceStartup + clip.length;
		}

		public void Stop() { busyUntil = -1; }

		public void PlayOneShot(AudioClip oneShot)
		{
			if (oneShot == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
			played.Add(oneShot.name);
			busyUntil = System.Math.Max(busyUntil, Time.realtimeSinceStartup + oneShot.length);
		}
	}
}
