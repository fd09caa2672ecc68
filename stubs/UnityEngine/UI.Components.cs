// Stand-in for part of the Unity engine: UnityEngine.UI components as plain state holders (no drawing, no layout).
// Written from the game's callers. Button and Toggle answer the pointer clicks the stand-in's frame driver sends.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public Font font;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();
		public virtual void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[SerializeField] bool m_IsOn;
		public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
		public virtual void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) isOn = !isOn; }
	}

	public class Slider : Selectable
	{
		/// <summary>
		/// These are plain fields, so changing the range here leaves the current value untouched;
		/// Unity's range setters clamp the value into the new range.
		/// </summary>
		public float minValue = 0, maxValue = 1;
		public bool wholeNumbers;
		[SerializeField] float m_Value;
		public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();
		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		/// <summary>
		/// This is a plain field, so setting it fires no event; Unity's text setter invokes
		/// onValueChanged.
		/// </summary>
		public string text = "";
		public bool isFocused { get; private set; }
		public void ActivateInputField() { isFocused = interactable; }
		public void DeactivateInputField() { isFocused = false; }
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content, viewport;
		public UnityEvent<Vector2> onValueChanged { get; set; } = new UnityEvent<Vector2>();
		Vector2 normalized = new Vector2(0, 1);

		public Vector2 normalizedPosition
		{
			get { return normalized; }
			set
			{
				if (value == normalized) return;
				normalized = value;
				if (content != null)
				{
					Rect view = (viewport != null ? viewport : (RectTransform)transform).rect, c = content.rect;
					content.anchoredPosition = new Vector2(-value.x * Mathf.Max(0, c.width - view.width), (1 - value.y) * Mathf.Max(0, c.height - view.height));
				}
				onValueChanged.Invoke(value);
			}
		}
		public float verticalNormalizedPosition { get { return normalized.y; } set { normalizedPosition = new Vector2(normalized.x, value); } }
	}

	public abstract class LayoutGroup : UIBehaviour { }
	public class ContentSizeFitter : UIBehaviour { }
	public class CanvasScaler : UIBehaviour { public Vector2 referenceResolution = new Vector2(800, 600); }

	// Stand-in: layout is not computed; positions and sizes stay as set.
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
