/*
 * Animates a header between an expanded and a collapsed look as a scroll view moves. A time value
 * from 0 (expanded) to 1 (collapsed) goes through InterpolateData to set the title's margins, top
 * position and font size, and the background's alpha. Setup picks the starting state. In Animated
 * mode, OnScroll feeds the scroll offset into the same SetAnimationTime path, and the other modes
 * disable the component at the end of Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScrollHeaderController : MonoBehaviour
{
	public enum Behaviour
	{
		Animated,
		AlwaysCollapsed,
		AlwaysExpanded,
	}
	
	// Font size and title margins for one header state
	private struct StateData
	{
		public float fontSize;
		public float left;
		public float right;
		public float top;
	}
	
	// Parameters for collapse state
	private StateData collapsedData = new StateData()
	{
		fontSize = 41,
		left = 83,
		top = 16,
		right = 196,
	};

	// Parameters for expanded state
	private StateData expandedData = new StateData()
	{
		fontSize = 70,
		left = 20,
		top = -46,
		right = 20,
	};

	public TextMeshProUGUI title;
	public Image background;
	public ScrollRect scrollRect;
	public float scrollAnimationOffset = 100;
	public Behaviour behaviour = Behaviour.Animated;

	public float expandedLeftMargin = 20;
	public string localizationKey = string.Empty;

	void Start()
	{
		Setup();

		if(!string.IsNullOrEmpty(localizationKey))
			title.text = LanguageManager.GetTranslatedText(localizationKey);
		
		if(behaviour == Behaviour.Animated)
			scrollRect.onValueChanged.AddListener(OnScroll);
		else
			base.enabled = false;
	}
	
	/// <summary>
	/// Called when the view is scrolled, changes the time in the animation curve
	/// </summary>
	private void OnScroll(Vector2 position)
	{
		float t = scrollRect.content.anchoredPosition.y;
		// The content's Y offset divided by scrollAnimationOffset gives t: with an offset of 100,
		// scrolling 50 gives 0.5, which is halfway, and 150 clamps to 1.
		t = Mathf.Clamp01(t / scrollAnimationOffset);
		SetAnimationTime(t);
	}
	
	private void Setup()
	{
		// Replaces the default expanded left margin with the inspector value before any
		// interpolation reads it.
		expandedData.left = expandedLeftMargin;
		
		if(behaviour == Behaviour.Animated || behaviour == Behaviour.AlwaysExpanded)
        {
			SetAnimationTime(0);
        }
		else
        {
			SetAnimationTime(1);
        }
	}

	/// <summary>
	/// Runs Setup whenever inspector values change, so the editor previews the chosen starting
	/// state.
	/// </summary>
	void OnValidate()
	{
		Setup();
	}

	/// <summary>
	/// Returns a mix of between the two animation data structures
	/// </summary>
	private StateData InterpolateData(float time)
	{
		return new StateData()
		{
			fontSize = Mathf.Lerp(expandedData.fontSize, collapsedData.fontSize, time),
			left = Mathf.Lerp(expandedData.left, collapsedData.left, time),
			right = Mathf.Lerp(expandedData.right, collapsedData.right, time),
			top = Mathf.Lerp(expandedData.top, collapsedData.top, time),
		};
	}
	
	private void SetAnimationTime(float time)
	{
		var current = InterpolateData(time);

		RectTransform rectT = title.transform as RectTransform;
		rectT.offsetMin = new Vector2(current.left, rectT.offsetMin.y);
		// offsetMax is negated because a positive right margin has to pull the right edge inward.
		rectT.offsetMax = new Vector2(-current.right, rectT.offsetMax.y);
		rectT.anchoredPosition = new Vector2(rectT.anchoredPosition.x, current.top);
		title.fontSize = current.fontSize;
		title.fontSizeMax = current.fontSize;
		
		background.color = Color.Lerp(new Color(1, 1, 1, 0), Color.white, time);
	}
}
