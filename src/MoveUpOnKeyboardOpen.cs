/*
 * Each frame the script looks for a focused input among inputs; when one gains focus it computes
 * how far the container must rise so that field sits above the on-screen keyboard, and it tweens
 * that offset. When no input is focused it tweens the offset back to zero. The offset goes to a
 * CanvasContainer on the container if one exists, otherwise straight into the container's
 * RectTransform offsets. The isKeyboardOpen flag makes each open or close act once per change of
 * focus.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MoveUpOnKeyboardOpen : MonoBehaviour
{
    public Transform container;
    public InputField[] inputs;

    float _offset;
    private bool isKeyboardOpen;
    CanvasContainer canvasContainer;

    void Awake()
    {
        canvasContainer = container.GetComponent<CanvasContainer>();
    }

    void Update()
    {
        InputField focusedInput = inputs.FirstOrDefault(x => x.isFocused);

        if (focusedInput != null)
        {
            OnKeyboardOpen(focusedInput.transform as RectTransform);
        }
        else
        {
            OnKeyboardClose();
        }
    }

    /// <summary>
    /// Called when the keyboard opens while the given item is focused.
    /// </summary>
    private void OnKeyboardOpen(RectTransform item)
    {
        if (isKeyboardOpen) { return; }

        isKeyboardOpen = true;

        float keyboardHeight = TouchScreenKeyboard.area.height;
        Bounds relativeBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(transform, item);

        // This is the bottom edge of the field, measured against this transform, plus the keyboard
        // height. For example, with the bottom edge at -900 and a 600 keyboard, itemY is -300.
        float itemY = relativeBounds.min.y + keyboardHeight;

        CanvasScaler scaler = GetComponentInParent<CanvasScaler>();
        // The extra margin is a quarter of the canvas reference height; a reference height of 1920
        // gives 480.
        float margin = scaler.referenceResolution.y * 0.25f;

        // The offset already applied is added back. With itemY -300, margin 480 and _offset 0, the
        // target is 780.
        AnimateOffset(-itemY + _offset + margin);
    }

    private void OnKeyboardClose()
    {
        if (!isKeyboardOpen) { return; }

        isKeyboardOpen = false;
        AnimateOffset(0);
    }

    private void AnimateOffset(float offset)
    {
        // Negative targets are clamped so the container never moves below its rest position.
        offset = Mathf.Max(offset, 0);
        float from = _offset;

        DOTween.To(() => from, SetOffset, offset, 0.4f).SetEase(Ease.InOutCubic);
    }

    private void SetOffset(float offset)
    {
        _offset = offset;

        if (canvasContainer != null)
        {
            canvasContainer.moveUpOffset = offset;
        }
        else
        {
            RectTransform containerAsRt = container as RectTransform;
            containerAsRt.offsetMax = Vector2.up * offset;
            containerAsRt.offsetMin = Vector2.up * offset;
        }
    }
}
