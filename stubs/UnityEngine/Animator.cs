// Plain stand-in for the Unity engine, not Unity's code: an animator of int and bool parameters whose
// state is the value of its int parameter; each state plays a blank placeholder clip of one second.
// It stands in for the missing animator controller asset: the host names the one-shot states, and
// when one of those clips has played, the animator calls OnStateExit of its behaviours.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length = 1;
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash;
		public float normalizedTime;
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip;
	}

	public abstract class StateMachineBehaviour : Object
	{
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		Dictionary<string, int> ints = new Dictionary<string, int>();
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		HashSet<int> oneShotStates = new HashSet<int>();
		readonly AnimationClip clip = new AnimationClip { name = "Placeholder" };
		string stateParameter;
		int state;
		float stateTime;

		public int GetInteger(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }
		public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
		public void SetBool(string name, bool value) { bools[name] = value; }

		public void SetInteger(string name, int value)
		{
			ints[name] = value;
			if (stateParameter == null) stateParameter = name;
			if (name == stateParameter && value != state)
			{
				state = value;
				stateTime = 0;
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { fullPathHash = state, normalizedTime = stateTime / clip.length };
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return new[] { new AnimatorClipInfo { clip = clip } };
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			state = stateNameHash;
			stateTime = normalizedTime * clip.length;
		}

		// For the host: the behaviour whose OnStateExit runs when one of these states has played.
		public void AddBehaviour(StateMachineBehaviour behaviour, params int[] oneShots)
		{
			behaviours.Add(behaviour);
			oneShotStates.UnionWith(oneShots);
		}

		internal void Advance(float dt)
		{
			stateTime += dt;
			if (stateTime < clip.length || !oneShotStates.Contains(state)) return;
			AnimatorStateInfo info = new AnimatorStateInfo { fullPathHash = state, normalizedTime = 1 };
			stateTime = 0;
			foreach (StateMachineBehaviour b in behaviours)
				Engine.Call(b, typeof(StateMachineBehaviour).GetMethod("OnStateExit"), new object[] { this, info, 0 });
		}

		internal override Component Copy()
		{
			var c = (Animator)base.Copy();
			c.ints = new Dictionary<string, int>(ints);
			c.bools = new Dictionary<string, bool>(bools);
			c.behaviours = new List<StateMachineBehaviour>(behaviours);
			c.oneShotStates = new HashSet<int>(oneShotStates);
			return c;
		}
	}
}
