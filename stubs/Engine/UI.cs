// Stand-in for Unity's events, its UI components and TextMeshPro: plain holders of what the scripts
// set and read, with Unity's events where the scripts rely on them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }

	public class UnityEvent : UnityEventBase
	{
		private readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get { return overridden ?? sprite; } set { overridden = value; } }
		private Sprite overridden;
		public bool preserveAspect { get; set; }
		public float fillAmount { get; set; } = 1f;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public void Select() { EventSystem.current.currentSelectedGameObject = gameObject; }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		private bool on = true;
		public bool isOn
		{
			get { return on; }
			set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
		}
	}

	public class InputField : Selectable
	{
		private string value = string.Empty;
		private Text shown;
		public string text
		{
			get { return value; }
			// Setting text only stores the value, with null turned into an empty string, and shows
			// it in textComponent. No event fires here, but Unity's InputField raises
			// onValueChanged when its text changes.
			set { this.value = value ?? string.Empty; textComponent.text = this.value; }
		}
		/// <summary>The Text that shows the field's value, a child made when first needed.</summary>
		public Text textComponent
		{
			get
			{
				// A missing Text is made on first read, as a child named Text. Unity's getter
				// returns null when no Text was assigned.
				if (shown == null)
				{
					var go = new GameObject("Text");
					go.transform.SetParent(transform, false);
					shown = go.AddComponent<Text>();
				}
				return shown;
			}
			set { shown = value; }
		}
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}
		public class DropdownEvent : UnityEvent<int> { }

		private int current;
		private Text caption;
		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		/// <summary>True while the list of options is open.</summary>
		public bool shown;

		/// <summary>The Text that shows the chosen option, a child made when first needed.</summary>
		public Text captionText
		{
			get
			{
				// A missing caption is made here as a child named Label. Unity's getter returns
				// null when none was assigned.
				if (caption == null)
				{
					var go = new GameObject("Label");
					go.transform.SetParent(transform, false);
					caption = go.AddComponent<Text>();
				}
				return caption;
			}
			set { caption = value; }
		}

		/// <summary>Setting a new value shows that option and fires onValueChanged, as in Unity.</summary>
		public int value
		{
			get { return current; }
			set
			{
				int v = Math.Max(0, Math.Min(value, options.Count - 1));
				if (v == current) return;
				current = v;
				Refresh();
				onValueChanged.Invoke(current);
			}
		}

		private void Refresh() { if (current < options.Count) captionText.text = options[current].text ?? string.Empty; }
		public void ClearOptions() { options.Clear(); current = 0; captionText.text = string.Empty; }
		public void AddOptions(List<OptionData> add) { options.AddRange(add); Refresh(); }
		public void AddOptions(List<string> add) { foreach (string s in add) options.Add(new OptionData(s)); Refresh(); }
		/// <summary>
		/// Show and Hide only flip shown and build no objects for the option list. Unity builds the
		/// list's objects when the dropdown is shown.
		/// </summary>
		public void Show() { shown = true; }
		public void Hide() { shown = false; }
	}

	public class Scrollbar : Selectable
	{
		/// <summary>
		/// Any value is kept as given, and no event fires. Unity's Scrollbar clamps value to 0..1
		/// and raises onValueChanged.
		/// </summary>
		public float value { get; set; }
	}

	public class Slider : Selectable
	{
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		/// <summary>
		/// The value is stored without clamping to minValue and maxValue, and no event fires.
		/// Unity's Slider clamps it and raises onValueChanged.
		/// </summary>
		public float value { get; set; }
	}

	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		private Vector2 position = new Vector2(0f, 1f);
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		/// <summary>Moving the view fires onValueChanged with the new position, as Unity does on its next update.</summary>
		public Vector2 normalizedPosition
		{
			get { return position; }
			// The position is only a stored value with no content to move, and the event fires
			// inside the setter, before it returns.
			set { if (position == value) return; position = value; onValueChanged.Invoke(value); }
		}
		public float verticalNormalizedPosition
		{
			get { return position.y; }
			set { normalizedPosition = new Vector2(position.x, value); }
		}
		public float horizontalNormalizedPosition
		{
			get { return position.x; }
			set { normalizedPosition = new Vector2(value, position.y); }
		}
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public bool childControlHeight { get; set; }
		public bool childControlWidth { get; set; }
		public bool childForceExpandHeight { get; set; }
		public bool childForceExpandWidth { get; set; }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

namespace TMPro
{
	using UnityEngine.UI;

	public class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
		public void SetText(string value) { text = value; }
	}

	public class TextMeshProUGUI : TMP_Text { }
}
