/*
 * When showPolyCollider is set, draws the first path of the object's PolygonCollider2D as debug
 * lines from the transform position: each edge plus a line from the position to each vertex.
 */
using UnityEngine;

public class ShowPolyCollider : MonoBehaviour {

    public bool showPolyCollider = false;

    private Vector2[] verts;
    private PolygonCollider2D pc2d;

	// Use this for initialization
	void Start ()
    {
        verts = gameObject.GetComponent<PolygonCollider2D>().GetPath(0);

    }

   
	
	void OnDrawGizmos ()
    {
        if (showPolyCollider)
        {
            Gizmos.color = new Color(1, 1, 0, 0.1f);
            verts = gameObject.GetComponent<PolygonCollider2D>().GetPath(0);

            // Vertices are added to the position only, so the transform's rotation and scale are
            // not applied. The edge that closes the shape, from the last vertex back to the first,
            // is drawn after the loop.
            for (int i = 0; i < verts.Length - 1; i++)
            {
                Debug.DrawLine((Vector2)transform.position + verts[i], (Vector2)transform.position + verts[i + 1]);
                Debug.DrawLine((Vector2)transform.position, (Vector2)transform.position + verts[i]);
                
            }

            Debug.DrawLine((Vector2)transform.position + verts[verts.Length - 1], (Vector2)transform.position + verts[0]);
            Debug.DrawLine((Vector2)transform.position, (Vector2)transform.position + verts[verts.Length - 1]);
        }
    }
}
