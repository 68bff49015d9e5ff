/*
 * Serializable path edge joining two indices into a node list, with a tile width and a PathType
 * that SetNodes creates when missing.
 */
using UnityEngine;

namespace PathMesh2D {
	[System.Serializable]
	public class Path2D {
		public int nodeA;
		public int nodeB;

		public PathType pathType;

		public float tileWidth = 0.5f;

		public Path2D (int a, int b) {
			this.nodeA = a;
			this.nodeB = b;
		}

		public Path2D () {
			pathType = new PathType();
		}
		
		public void SetNodes(int a, int b) {
			this.nodeA = a;
			this.nodeB = b;

			if (pathType == null) {
				pathType = new PathType();
			}
		}

	}
}
