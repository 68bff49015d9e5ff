/*
 * Draws and colors a physics cable made of jointed segments that hang between two plugs. Start
 * sizes both plug distance joints from the plugs' starting spacing, gives each segment a per-cable
 * physics layer, and sets segment collisions and hinge limits from cableColl. Each frame,
 * UpdateLineRenderer traces plug A, every segment and plug B, then each end of the line shows the
 * on color only while its socket is set and reports power. OnValidate and OnDrawGizmos run in the
 * editor and find the "Cable" child themselves instead of using what Start stores.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ElectroCable : MonoBehaviour
{
    public Color cableColorOff;
    public Color cableColorOn;
    private List<Transform> cableSegments;
    public GameObject plugA;
    public GameObject plugB;
    public GameObject SocketA;
    public GameObject SocketB;
    public enum InterpolationType
    {
        linearAtOrigin,
        linearAtAngle,
        bezierAtAngle,
        bezierAtOrigin
    }

    public bool showCurve;
    public bool showSprite;
    public InterpolationType interpolation;
    public float dragTime;
    public float renderLineLayer;
    public Vector2 cableCenter;
    public float length;
    public float width;
    public float collRatio;
    public LayerMask myLayer;
    Transform cable;
    LineRenderer lineRenderer;
    float cableContrast = 1f;
    public bool cableColl;

    // Use this for initialization
    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        cable = transform.Find("Cable");
        // Both joints get the same value, so they start at the plugs' spacing as placed in the
        // scene.
        length = (plugA.transform.position - plugB.transform.position).magnitude;
        
        //Jointdistances
        plugA.GetComponent<DistanceJoint2D>().distance = length;
        plugB.GetComponent<DistanceJoint2D>().distance = length;

        plugA.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        plugB.transform.eulerAngles = new Vector3(0f, 0f, 0f);

        lineRenderer.startColor = cableColorOff;
        lineRenderer.endColor = cableColorOff;

        // Every pair of segments ignores each other, and every segment gets the cable's layer.
        for(int i = 0; i < cable.childCount; i++)
        {
            // The layer name comes from this cable's place among its siblings; for example, the
            // third sibling (index 2) puts its segments on "Cable3".
            cable.GetChild(i).gameObject.layer = LayerMask.NameToLayer("Cable" + (transform.GetSiblingIndex()+1).ToString());
            for(int j = i+1; j < cable.childCount; j++)
            {
                //Children Collision Inactive
                Physics2D.IgnoreCollision(cable.GetChild(i).GetComponent<BoxCollider2D>(), cable.GetChild(j).GetComponent<BoxCollider2D>());
            }
        }
        
        // After the loop above, no segment collides with another. With cableColl on, segments two
        // apart collide again while direct neighbours stay ignored; with five segments that
        // re-enables the pairs (0,2), (1,3) and (2,4).
        if(cableColl)
        {
            for (int k = 1; k < cable.childCount - 1; k++)
            {
                Physics2D.IgnoreCollision(cable.GetChild(k-1).GetComponent<BoxCollider2D>(), cable.GetChild(k+1).GetComponent<BoxCollider2D>(), false);
            }
        }
        
        for (int l = 0; l < cable.childCount; l++)
        {
            // Hinge limits are kept only when segments don't collide. With cableColl on, the
            // collisions re-enabled above hold the bends instead.
            cable.GetChild(l).GetComponent<HingeJoint2D>().useLimits = !cableColl;
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        UpdateLineRenderer();

        if (SocketA != null)
        {
            // Each end is colored from its own socket, so a cable between a powered and an
            // unpowered socket shows a gradient.
            lineRenderer.startColor = SocketA.GetComponent<ElectroSocketScript>().power ? cableColorOn : cableColorOff;
            plugA.GetComponent<SpriteRenderer>().color = SocketA.GetComponent<ElectroSocketScript>().power ? cableColorOn : cableColorOff;
        }
        else
        {
            lineRenderer.startColor = cableColorOff;
            plugA.GetComponent<SpriteRenderer>().color = cableColorOff;
        }
        if (SocketB != null)
        {
            lineRenderer.endColor = SocketB.GetComponent<ElectroSocketScript>().power ? cableColorOn : cableColorOff;
            plugB.GetComponent<SpriteRenderer>().color = SocketB.GetComponent<ElectroSocketScript>().power ? cableColorOn : cableColorOff;
        }
        else
        {
            lineRenderer.endColor = cableColorOff;
            plugB.GetComponent<SpriteRenderer>().color = cableColorOff;
        }
    }

    void OnDrawGizmos()
    {
        // Lines are drawn only while dragTime is zero. The two bezier cases below draw nothing.
        if (showCurve && dragTime == 0)
        {
            // Looked up here too, as the editor draws gizmos before Start has run.
            Transform cable = transform.Find("Cable");
            Vector2 ctrpta;
            Vector2 ctrptb;
            Transform hingeA;
            Transform hingeB;
            Transform hingeC;
            switch (interpolation)
            {
                case InterpolationType.bezierAtOrigin:
                    break;
                case InterpolationType.bezierAtAngle:
                    break;
                case InterpolationType.linearAtAngle:
                    // A joint point is the mean of a segment's position plus its hinge anchor and
                    // the next segment's position plus that hinge's connected anchor. Plug A links
                    // to the first such point, the last point links to plug B, and the loop links
                    // the points in between. This needs at least three segments, since child
                    // childCount-3 is read.
                    hingeA = cable.GetChild(1);
                    hingeB = cable.GetChild(2);
                    ctrpta = plugA.transform.position;
                    ctrptb = ((Vector2)hingeA.position + hingeA.GetComponent<HingeJoint2D>().anchor + (Vector2)hingeB.position + hingeA.GetComponent<HingeJoint2D>().connectedAnchor) / 2;
                    Debug.DrawLine(ctrpta, ctrptb, cableColorOff);
                    //Dernier arc
                    hingeA = cable.GetChild(cable.childCount - 2);
                    hingeB = cable.GetChild(cable.childCount - 3);
                    ctrpta = ((Vector2)hingeA.position + hingeA.GetComponent<HingeJoint2D>().anchor + (Vector2)hingeB.position + hingeA.GetComponent<HingeJoint2D>().connectedAnchor) / 2;
                    ctrptb = plugB.transform.position;
                    Debug.DrawLine(ctrpta, ctrptb, cableColorOff);
                    //Arcs du Cable
                    for (int i = 1; i < cable.childCount-3; i++)
                    {
                        hingeA = cable.GetChild(i);
                        hingeB = cable.GetChild(i + 1);
                        hingeC = cable.GetChild(i + 2);
                        ctrpta = ((Vector2)hingeA.position + hingeA.GetComponent<HingeJoint2D>().anchor + (Vector2)hingeB.position + hingeA.GetComponent<HingeJoint2D>().connectedAnchor) / 2;
                        ctrptb = ((Vector2)hingeB.position + hingeB.GetComponent<HingeJoint2D>().anchor + (Vector2)hingeC.position + hingeB.GetComponent<HingeJoint2D>().connectedAnchor) / 2;
                        Debug.DrawLine(ctrpta, ctrptb, cableColorOff);
                    }
                    break;
                case InterpolationType.linearAtOrigin:
                    // Straight lines join segment origins only. The plugs are left out.
                    for (int i = 0; i < cable.childCount - 1; i++)
                    {
                        Debug.DrawLine(cable.GetChild(i).position, cable.GetChild(i + 1).position, cableColorOff);
                    }
                    break;
            }
        }
    }

    void OnValidate()
    {
        // With cableContrast at 1, the plugs get exactly the off color. The alpha is never scaled.
        var plugColor = new Color(cableColorOff.r * cableContrast, cableColorOff.g * cableContrast, cableColorOff.b * cableContrast, cableColorOff.a);
        plugA.GetComponent<SpriteRenderer>().color = plugColor;
        plugB.GetComponent<SpriteRenderer>().color = plugColor;
        foreach (Transform go in transform.Find("Cable"))
        {
            SpriteRenderer mySprite = go.gameObject.GetComponent<SpriteRenderer>();
            mySprite.color = cableColorOff;
            mySprite.enabled = showSprite;
            // Only the y scale changes; for example, width 0.2 with collRatio 0.5 gives segments a
            // height of 0.1.
            go.localScale = new Vector3(go.localScale.x, width*collRatio, go.localScale.z);
        }
        UpdateLineRenderer();
    }

    void UpdateLineRenderer()
    {
        Transform cableSegments;
        cableSegments = transform.Find("Cable");
        // There is one point per segment plus one for each plug, so ten segments give twelve
        // points. Every point's z is renderLineLayer, which sets the line's depth.
        Vector3[] linePos = new Vector3[cableSegments.childCount + 2];
        linePos[0] = new Vector3(plugA.transform.position.x, plugA.transform.position.y, renderLineLayer);
        for (int i = 0; i < cableSegments.childCount; i++)
        {
            linePos[i + 1] = new Vector3(cableSegments.GetChild(i).position.x, cableSegments.GetChild(i).position.y, renderLineLayer);
        }
        linePos[cableSegments.childCount + 1] = new Vector3(plugB.transform.position.x, plugB.transform.position.y, renderLineLayer);
        GetComponent<LineRenderer>().SetPositions(linePos);
        // Segment height uses width times collRatio, so the drawn line can be thicker or thinner
        // than the colliders.
        GetComponent<LineRenderer>().widthMultiplier = width;
    }
}
