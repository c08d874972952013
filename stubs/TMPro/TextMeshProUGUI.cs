// Stand-in for TextMesh Pro (TMPro): a text label that holds its text; nothing is drawn.
using UnityEngine;

namespace TMPro
{
	public class TextMeshProUGUI : MonoBehaviour
	{
		public string text { get; set; } = string.Empty;
	}
}
