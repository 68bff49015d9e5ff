/*
 * Draws a LineRenderer through the world positions of this object's children, in child order. It
 * redraws at Start and on every gizmo pass, so the line follows children moved in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmallCableScript : MonoBehaviour
{
    List<Vector3> myPositions;
    LineRenderer myLine;
    // Use this for initialization
    void Start()
    {

        RenderLine();

    }

    void OnDrawGizmos()
    {
        RenderLine();
    }

    // Update is called once per frame
    void Update()
    {
    }
    void RenderLine()
    {
        myLine = GetComponent<LineRenderer>();

        myPositions = new List<Vector3>();

        for (int i = 0; i < transform.childCount; i++)
        {
            myPositions.Add(gameObject.transform.GetChild(i).position);
        }
        // With no children, the line gets zero points and shows nothing.
        myLine.positionCount = myPositions.Count;
        myLine.SetPositions(myPositions.ToArray());
    }
}
