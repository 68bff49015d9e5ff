/*
 * Holds three flags: whether the object shows in light, in dark, and whether it lies in a light
 * area.
 */
using UnityEngine;

public class EnvSwitchScript : MonoBehaviour {

	public bool visibileInLight;
	public bool visibileInDark;

	public bool inLightArea;
}
