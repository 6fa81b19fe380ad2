// Stand-in for TextMesh Pro (TMPro): text components, input field and font asset. No rendering: values are kept as set. Not the real library.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
		public TMP_FontAsset font { get; set; }

		public void SetText(string sourceText)
		{
			text = sourceText;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SelectionEvent : UnityEvent<string> { }

		private string _Text = string.Empty;

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SelectionEvent onSelect { get; set; } = new SelectionEvent();
		public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

		public string text
		{
			get { return _Text; }
			set
			{
				string newText = value ?? string.Empty;
				if (_Text != newText)
				{
					_Text = newText;
					onValueChanged.Invoke(_Text);
				}
			}
		}

		/// <summary>
		/// An empty body, unlike TextMesh Pro, which moves the caret to the start of the text and
		/// extends the selection when shift is true.
		/// </summary>
		public void MoveTextStart(bool shift)
		{
		}
	}
}
