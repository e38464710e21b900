/*
 * Stand-in for TextMesh Pro (TMPro): rich texts whose <link=ID> tags are parsed into link info, and
 * the hit tests TMPLinkManager asks, answered from the object last clicked with `click PATH`.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public struct TMP_LinkInfo
	{
		internal string id;
		public string GetLinkID() { return id; }
	}

	public class TMP_TextInfo
	{
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public int linkCount { get { return linkInfo.Length; } }
	}

	public class TMP_Text : MaskableGraphic
	{
		string _text = "";
		public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();
		public float fontSize = 14;
		public string text
		{
			get { return _text; }
			set
			{
				_text = value ?? "";
				var links = new List<TMP_LinkInfo>();
				foreach (Match m in Regex.Matches(_text, "<link=\"?([^\">]*)\"?>"))
					links.Add(new TMP_LinkInfo { id = m.Groups[1].Value });
				textInfo = new TMP_TextInfo { linkInfo = links.ToArray() };
			}
		}
		public float preferredHeight { get { return Regex.Replace(_text, "<[^>]*>", "").Split('\n').Length * fontSize * 1.2f; } }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public static class TMP_TextUtilities
	{
		public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera)
		{
			return StandInPlayer.pointerTarget != null && rectTransform != null && rectTransform.gameObject == StandInPlayer.pointerTarget;
		}

		// The first link of a clicked text.
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			return IsIntersectingRectTransform(text.rectTransform, position, camera) && text.textInfo.linkCount > 0 ? 0 : -1;
		}
	}
}
