/*
 * Groups sprites for path pieces. The constructor fills sprites with five nulls, one per entry of
 * names, so both lists share indices.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathType
{
	public Sprite ground;
	public Sprite wall;
	public Sprite deadEnd;
	public Sprite openEnd;
	public Sprite midNode;

	public List<Sprite> sprites;
	public List<string> names;

	public PathType ()
	{
		sprites = new List<Sprite>();
		for (int i = 0; i < 5; i++) {
			sprites.Add(null);
		}

		names = new List<string>();
		names.Add("ground");
		names.Add("wall");
		names.Add("deadEnd");
		names.Add("openEnd");
		names.Add("midNode");

	}
}
