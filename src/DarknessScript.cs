using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Placeholder component; Start and Update do nothing, so the fields are only stored.
/// </summary>
public class DarknessScript : MonoBehaviour
{
    public List<Transform> shines = new List<Transform>();
    public RenderTexture texInput;
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
