// Plain stand-in for the Unity engine, not Unity's code and no physics engine: bodies move by their
// velocity, and trigger and collision messages, raycasts and overlaps come from the overlap of
// collider shapes (box and circle by shape, polygon by its bounds, rotation ignored); the stay
// message comes every step of a contact, the first one included. No gravity, no joint solving, no
// collision response.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

	[Flags]
	public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float gravityScale = 1;
		public float mass = 1;
		public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
		public RigidbodyConstraints2D constraints;

		bool moved;

		// The body is there at once, and its velocity does not move it on in this step.
		public void MovePosition(Vector2 p)
		{
			// In Unity the body reaches this position during the next physics step, not at once.
			transform.position = new Vector3(p.x, p.y, transform.position.z);
			moved = true;
		}

		internal void Step(float dt)
		{
			bool skip = moved;
			moved = false;
			if (bodyType == RigidbodyType2D.Static || skip) return;
			float dx = (constraints & RigidbodyConstraints2D.FreezePositionX) != 0 ? 0 : velocity.x * dt;
			float dy = (constraints & RigidbodyConstraints2D.FreezePositionY) != 0 ? 0 : velocity.y * dt;
			if (dx != 0 || dy != 0) transform.position += new Vector3(dx, dy, 0);
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		public Rigidbody2D attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody2D>(); } }

		internal virtual Vector2 Center
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y);
			}
		}

		// Half size of the box that the shape fills.
		internal abstract Vector2 Extents { get; }
		internal virtual bool IsCircle { get { return false; } }
		internal float Radius { get { return Extents.x; } }

		public int OverlapCollider(ContactFilter2D filter, Collider2D[] results)
		{
			int n = 0;
			foreach (Collider2D other in Physics2D.Colliders())
			{
				if (n == results.Length) break;
				if (other.gameObject == gameObject || !Physics2D.Overlaps(this, other)) continue;
				if (filter.useLayerMask && (filter.layerMask & (1 << other.gameObject.layer)) == 0) continue;
				if (!filter.useTriggers && other.isTrigger) continue;
				results[n++] = other;
			}
			return n;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		internal override Vector2 Extents
		{
			get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) / 2; }
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override bool IsCircle { get { return true; } }
		internal override Vector2 Extents
		{
			get { Vector3 s = transform.lossyScale; float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); return new Vector2(r, r); }
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		Vector2[][] paths = { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

		public Vector2[] GetPath(int index) { return (Vector2[])paths[index].Clone(); }
		public void SetPath(int index, Vector2[] points)
		{
			if (index >= paths.Length) Array.Resize(ref paths, index + 1);
			paths[index] = (Vector2[])points.Clone();
		}

		// Tested by the box around its points.
		Vector2 Min { get { return new Vector2(paths.SelectMany(p => p).Min(p => p.x), paths.SelectMany(p => p).Min(p => p.y)) + offset; } }
		Vector2 Max { get { return new Vector2(paths.SelectMany(p => p).Max(p => p.x), paths.SelectMany(p => p).Max(p => p.y)) + offset; } }

		internal override Vector2 Center
		{
			get { Vector3 s = transform.lossyScale; Vector2 m = (Min + Max) / 2; return (Vector2)transform.position + new Vector2(m.x * s.x, m.y * s.y); }
		}

		internal override Vector2 Extents
		{
			get { Vector3 s = transform.lossyScale; Vector2 e = (Max - Min) / 2; return new Vector2(Math.Abs(e.x * s.x), Math.Abs(e.y * s.y)); }
		}

		internal override Component Copy()
		{
			var c = (PolygonCollider2D)base.Copy();
			c.paths = paths.Select(p => (Vector2[])p.Clone()).ToArray();
			return c;
		}
	}

	public struct ContactFilter2D
	{
		public bool useLayerMask;
		public LayerMask layerMask;
		public bool useTriggers;
	}

	public struct ContactPoint2D
	{
		public Vector2 point;
		public Vector2 normal;
	}

	public class Collision2D
	{
		public GameObject gameObject { get { return collider.gameObject; } }
		public Collider2D collider;
		public Vector2 relativeVelocity;
		public ContactPoint2D[] contacts;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public float distance;
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody;
	}

	public class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor;
		public Vector2 connectedAnchor;
	}

	public class DistanceJoint2D : AnchoredJoint2D
	{
		public float distance = 1;
	}

	public class HingeJoint2D : AnchoredJoint2D
	{
		public bool useLimits;
	}

	public static class Physics2D
	{
		static readonly HashSet<(Collider2D, Collider2D)> ignoredPairs = new HashSet<(Collider2D, Collider2D)>(new Same());
		static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
		// Contacts of the last step: the pair, and whether it was a trigger contact.
		static Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>(new Same());

		// Pairs are told apart by reference: destroyed colliders all equal null.
		sealed class Same : IEqualityComparer<(Collider2D, Collider2D)>
		{
			public bool Equals((Collider2D, Collider2D) p, (Collider2D, Collider2D) q) { return ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2); }
			public int GetHashCode((Collider2D, Collider2D) p) { return RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2); }
		}

		public static void IgnoreCollision(Collider2D a, Collider2D b) { IgnoreCollision(a, b, true); }
		public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore)
		{
			if (ignore) { ignoredPairs.Add((a, b)); ignoredPairs.Add((b, a)); }
			else { ignoredPairs.Remove((a, b)); ignoredPairs.Remove((b, a)); }
		}

		public static void IgnoreLayerCollision(int a, int b) { IgnoreLayerCollision(a, b, true); }
		public static void IgnoreLayerCollision(int a, int b, bool ignore)
		{
			if (ignore) { ignoredLayers.Add((a, b)); ignoredLayers.Add((b, a)); }
			else { ignoredLayers.Remove((a, b)); ignoredLayers.Remove((b, a)); }
		}

		public static bool GetIgnoreLayerCollision(int a, int b) { return ignoredLayers.Contains((a, b)); }

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			var best = new RaycastHit2D();
			Vector2 dir = direction.normalized;
			foreach (Collider2D c in Colliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float t = RayDistance(c, origin, dir);
				if (t < 0 || t > distance || best.collider != null && t >= best.distance) continue;
				best = new RaycastHit2D { collider = c, distance = t, point = origin + dir * t };
			}
			return best;
		}

		// Distance along the ray to the shape, 0 when the ray starts inside it, -1 on a miss.
		static float RayDistance(Collider2D c, Vector2 o, Vector2 d)
		{
			Vector2 ctr = c.Center, e = c.Extents;
			if (c.IsCircle)
			{
				Vector2 m = o - ctr;
				float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - c.Radius * c.Radius;
				if (cc <= 0) return 0;
				float disc = b * b - cc;
				return b > 0 || disc < 0 ? -1 : -b - (float)Math.Sqrt(disc);
			}
			float tmin = 0, tmax = float.PositiveInfinity;
			for (int axis = 0; axis < 2; axis++)
			{
				float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
				float lo = (axis == 0 ? ctr.x - e.x : ctr.y - e.y), hi = (axis == 0 ? ctr.x + e.x : ctr.y + e.y);
				if (Math.Abs(da) < 1e-8f) { if (oa < lo || oa > hi) return -1; continue; }
				float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			return tmin <= tmax ? tmin : -1;
		}

		internal static IEnumerable<Collider2D> Colliders()
		{
			return Engine.ActiveObjects().SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled);
		}

		// Where a collider is, taken once per test: centre, half size, and whether it is a circle.
		internal struct Shape
		{
			public Vector2 c, e;
			public bool circle;
			public Shape(Collider2D col) { c = col.Center; e = col.Extents; circle = col.IsCircle; }
		}

		internal static bool Overlaps(Collider2D a, Collider2D b) { return Overlaps(new Shape(a), new Shape(b)); }

		static bool Overlaps(Shape a, Shape b)
		{
			Vector2 d = b.c - a.c;
			if (Math.Abs(d.x) >= a.e.x + b.e.x || Math.Abs(d.y) >= a.e.y + b.e.y) return false;
			if (a.circle && b.circle) return d.magnitude < a.e.x + b.e.x;
			if (a.circle || b.circle)
			{
				Shape circle = a.circle ? a : b, box = a.circle ? b : a;
				var closest = new Vector2(Mathf.Clamp(circle.c.x, box.c.x - box.e.x, box.c.x + box.e.x), Mathf.Clamp(circle.c.y, box.c.y - box.e.y, box.c.y + box.e.y));
				return (circle.c - closest).magnitude < circle.e.x;
			}
			return true;
		}

		// Bodies move by their velocity; then contacts are compared with the last step's to send the
		// enter, stay and exit messages.
		internal static void Step(float dt)
		{
			foreach (Rigidbody2D body in Engine.ActiveObjects().SelectMany(g => g.GetComponents<Rigidbody2D>()).ToList())
				body.Step(dt);

			List<Collider2D> all = Colliders().ToList();
			Rigidbody2D[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
			Shape[] shapes = all.Select(c => new Shape(c)).ToArray();
			var now = new Dictionary<(Collider2D, Collider2D), bool>(new Same());
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider2D a = all[i], b = all[j];
					Rigidbody2D ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null || ra != null && ra == rb) continue;
					if (ignoredPairs.Contains((a, b)) || ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer))) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !(ra != null && ra.bodyType == RigidbodyType2D.Dynamic || rb != null && rb.bodyType == RigidbodyType2D.Dynamic)) continue;
					if (Overlaps(shapes[i], shapes[j])) now[(a, b)] = trigger;
				}

			Dictionary<(Collider2D, Collider2D), bool> before = contacts;
			contacts = now;
			foreach (var pair in now)
			{
				if (!before.TryGetValue(pair.Key, out bool wasTrigger) || wasTrigger != pair.Value)
					Send(pair.Key, pair.Value, "Enter2D");
				Send(pair.Key, pair.Value, "Stay2D");
			}
			foreach (var pair in before)
				if (!now.TryGetValue(pair.Key, out bool isTrigger) || isTrigger != pair.Value)
					Send(pair.Key, pair.Value, "Exit2D");
		}

		static void Send((Collider2D a, Collider2D b) pair, bool trigger, string phase)
		{
			if (trigger)
			{
				Engine.Message(pair.a.gameObject, "OnTrigger" + phase, pair.b);
				Engine.Message(pair.b.gameObject, "OnTrigger" + phase, pair.a);
			}
			else
			{
				Engine.Message(pair.a.gameObject, "OnCollision" + phase, Collision(pair.a, pair.b));
				Engine.Message(pair.b.gameObject, "OnCollision" + phase, Collision(pair.b, pair.a));
			}
		}

		// The collision as the owner of "self" sees it: the normal points from the other collider
		// toward it, along the axis of least overlap.
		static Collision2D Collision(Collider2D self, Collider2D other)
		{
			Vector2 d = self.Center - other.Center, es = self.Extents, eo = other.Extents;
			float px = es.x + eo.x - Math.Abs(d.x), py = es.y + eo.y - Math.Abs(d.y);
			Vector2 normal = px < py ? new Vector2(Mathf.Sign(d.x), 0) : new Vector2(0, Mathf.Sign(d.y));
			Vector2 point = other.Center + new Vector2(Mathf.Clamp(d.x, -eo.x, eo.x), Mathf.Clamp(d.y, -eo.y, eo.y));
			Rigidbody2D rs = self.attachedRigidbody, ro = other.attachedRigidbody;
			Vector2 relative = (rs == null ? Vector2.zero : rs.velocity) - (ro == null ? Vector2.zero : ro.velocity);
			return new Collision2D
			{
				collider = other,
				relativeVelocity = relative,
				contacts = new[] { new ContactPoint2D { point = point, normal = normal } }
			};
		}

		internal static void Reset()
		{
			ignoredPairs.Clear();
			ignoredLayers.Clear();
			contacts.Clear();
		}
	}
}
