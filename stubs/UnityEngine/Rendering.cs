// Plain stand-in for the Unity engine, not Unity's code and no renderer: renderers, texts, meshes and
// the camera keep what is set; Gizmos and the debug lines draw nothing; Debug.Log writes a line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Sprite : Object { }

	public class Texture : Object { }

	public class RenderTexture : Texture { }

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[2];

		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public float widthMultiplier = 1;

		public int positionCount
		{
			get { return points.Length; }
			set { Array.Resize(ref points, value); }
		}

		// As in Unity, only the first positionCount points are taken.
		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
		}

		public Vector3 GetPosition(int index) { return points[index]; }

		internal override Component Copy()
		{
			var c = (LineRenderer)base.Copy();
			c.points = (Vector3[])points.Clone();
			return c;
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which recomputes the mesh's normals from its
		/// triangles.
		/// </summary>
		public void RecalculateNormals() { }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Camera : Behaviour
	{
		public enum MonoOrStereoscopicEye { Left, Right, Mono }

		public Rect rect = new Rect(0, 0, 1, 1);
		public float farClipPlane = 1000;
		public float orthographicSize = 5;
		/// <summary>
		/// Fixed at 16:9 in this stub until it is set; Unity derives a camera's aspect from the
		/// screen and its viewport.
		/// </summary>
		public float aspect = 16f / 9f;

		public static Camera main
		{
			get { return Engine.ActiveObjects().Where(g => g.tag == "MainCamera").SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled); }
		}

		// The corners of the orthographic view at distance z, in camera space.
		public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
		{
			float h = orthographicSize, w = h * aspect;
			float x0 = -w + 2 * w * viewport.x, y0 = -h + 2 * h * viewport.y;
			float x1 = x0 + 2 * w * viewport.width, y1 = y0 + 2 * h * viewport.height;
			outCorners[0] = new Vector3(x0, y0, z);
			outCorners[1] = new Vector3(x0, y1, z);
			outCorners[2] = new Vector3(x1, y1, z);
			outCorners[3] = new Vector3(x1, y0, z);
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
		/// <summary>
		/// Writes the same plain line as Log in this stub; Unity logs the message as an error.
		/// </summary>
		public static void LogError(object message) { Log(message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}
}
