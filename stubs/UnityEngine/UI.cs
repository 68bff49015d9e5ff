// Plain stand-in for the Unity engine, not Unity's code: a UI text keeps what is set.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
		public Color color = Color.black;
	}
}
