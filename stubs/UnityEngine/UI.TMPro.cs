// Stand-in for part of the Unity engine's TextMesh Pro package (TMPro): text components as plain state holders.
// Written from the game's callers.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		public string text = "";
		public float fontSize = 36, fontSizeMax = 72;
		public float alpha { get { return color.a; } set { color.a = value; } }
		public void SetText(string sourceText) { text = sourceText; }
	}

	public class TextMeshProUGUI : TMP_Text { }
}
