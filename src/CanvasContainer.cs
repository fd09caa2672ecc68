using UnityEngine;

/// <summary>
/// A screen's container that moves up by an offset (e.g. above the keyboard).
/// </summary>
public class CanvasContainer : MonoBehaviour
{
    float _moveUpOffset;

    public float moveUpOffset
    {
        get { return _moveUpOffset; }
        set
        {
            _moveUpOffset = value;

            RectTransform rectTransform = transform as RectTransform;
            rectTransform.offsetMax = Vector2.up * value;
            rectTransform.offsetMin = Vector2.up * value;
        }
    }
}
