// Stand-in for TextMeshPro's text, input field and dropdown: only the members the scripts and the
// scene host use. Not TextMeshPro.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}

	public class TMP_InputField : MonoBehaviour
	{
		public enum ContentType
		{
			Standard,
			Password
		}

		private string _text = "";

		public UnityEvent<string> onValueChanged { get; private set; } = new UnityEvent<string>();
		public UnityEvent<string> onSubmit { get; private set; } = new UnityEvent<string>();
		public UnityEvent<string> onDeselect { get; private set; } = new UnityEvent<string>();
		public ContentType contentType { get; set; }

		/// <summary>
		/// Setting a different text raises onValueChanged with it.
		/// </summary>
		public string text
		{
			get => _text;
			set
			{
				value ??= "";
				if (value == _text)
					return;
				_text = value;
				onValueChanged.Invoke(value);
			}
		}

		public void ForceLabelUpdate()
		{
		}
	}

	public class TMP_Dropdown : MonoBehaviour
	{
		private readonly List<string> _options = new List<string>();
		private int _value;

		public UnityEvent<int> onValueChanged { get; private set; } = new UnityEvent<int>();
		public TMP_Text captionText { get; } = new TMP_Text();

		/// <summary>
		/// A value other than the current one is clamped to the options, shown in the caption and
		/// raised through onValueChanged.
		/// </summary>
		public int value
		{
			get => _value;
			set
			{
				if (value == _value || _options.Count == 0)
					return;
				_value = Math.Clamp(value, 0, _options.Count - 1);
				captionText.text = _options[_value];
				onValueChanged.Invoke(_value);
			}
		}

		public void AddOptions(List<string> options)
		{
			_options.AddRange(options);
			captionText.text = _options[Math.Clamp(_value, 0, _options.Count - 1)];
		}

		public void Select()
		{
		}
	}
}
