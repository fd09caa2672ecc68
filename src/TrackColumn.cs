using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TrackColumn : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// Column number passed to PadsManager.
	/// </summary>
	[Range(0, 3)]
	public int index;
	public KeyCode keyCode;
	
	private BoxCollider2D collider;

	void Awake()
	{
		collider = GetComponent<BoxCollider2D>();
	}

	void Start()
	{
		RectTransform rect = transform as RectTransform;
		// Collider is matched to the rect once in Start; later rect size changes are not followed.
		collider.size = rect.rect.size;
	}

	void Update()
	{
		// Keys and pointer both go through Press, so the input lock applies to both.
		if(Input.GetKeyDown(keyCode))
		{
			Press();
		}
	}

	/// <summary>
	/// Registers the "press" to the pads manager
	/// </summary>
	public void Press()
	{
		// Ignore input when paused
        if(LevelController.Instance.IsInputLocked)
            return;

		PadsManager.Instance.OnPressColumn(index);
	}
	
	// When the pointer is down, start the "press" process
	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		// The press tint (alpha 0.7) appears even when input is locked and clears on pointer up.
		Image image = GetComponent<Image>();

		// The image might not exist on purpose (invisible columns)
		if(image != null)
			image.color = image.color.WithAlpha(0.7f);

		// Register the press
		Press();
	}

	// When the pointer is up, reset the image, this effect adds more feedback for the user
	public void OnPointerUp(PointerEventData eventData)
	{
		Image image = GetComponent<Image>();
		
		// The image might not exist on purpose (invisible columns)
		if(image != null)
			image.color = image.color.WithAlpha(0f);
	}
}
