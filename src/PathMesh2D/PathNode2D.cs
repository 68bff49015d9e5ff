/*
 * Serializable path mesh node with a local position, a name, an index and an open flag.
 */
using UnityEngine;

namespace PathMesh2D {
	[System.Serializable]
	public class PathNode2D {
		public Vector2 position;
		
		public string name;
		
		public int indexId;
		
		public bool open;
		
		public PathNode2D (Vector2 pos, string name) {
			this.position = pos;
			this.name = name;
		}
	}
}
