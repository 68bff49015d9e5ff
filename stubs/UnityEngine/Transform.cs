// Plain stand-in for the Unity engine, not Unity's code: the transform hierarchy with local and world
// position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();
		Vector3 localPos;
		Vector3 localEuler;
		Vector3 localScl = Vector3.one;

		public bool hasChanged { get; set; } = true;

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position, euler = eulerAngles, scale = lossyScale;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				eulerAngles = euler;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
			hasChanged = true;
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public int GetSiblingIndex() { return parentTransform == null ? Engine.RootIndex(this) : parentTransform.children.IndexOf(this); }
		/// <summary>
		/// Loops over a copy of the children, so a loop that reparents them still reaches each one.
		/// Unity's enumerator reads the live children by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; hasChanged = true; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return Normalize(localEuler); } set { localEuler = value; hasChanged = true; } }
		public Quaternion localRotation { get { return Quaternion.Euler(localEuler); } set { localEulerAngles = value.eulerAngles; } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		// Rotations in this 2D game turn about z, so world angles add up along the parents.
		public Vector3 eulerAngles
		{
			get { return Normalize(parentTransform == null ? localEuler : parentTransform.eulerAngles + localEuler); }
			set { localEulerAngles = parentTransform == null ? value : value - parentTransform.eulerAngles; }
		}
		public Quaternion rotation { get { return Quaternion.Euler(eulerAngles); } set { eulerAngles = value.eulerAngles; } }

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPos + localRotation * Vector3.Scale(localScl, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = (parentTransform == null ? point : parentTransform.InverseTransformPoint(point)) - localPos;
			p = Quaternion.Inverse(localRotation) * p;
			return new Vector3(p.x / localScl.x, p.y / localScl.y, p.z / localScl.z);
		}

		static Vector3 Normalize(Vector3 e)
		{
			return new Vector3(Angle(e.x), Angle(e.y), Angle(e.z));
		}

		static float Angle(float a)
		{
			a %= 360f;
			return a < 0 ? a + 360f : a;
		}
	}
}
