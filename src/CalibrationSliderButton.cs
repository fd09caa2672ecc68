/*
 * While the pointer is held on this button, changes the calibration delay every frame: up when
 * increase is set, down otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CalibrationSliderButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    bool isDown;
    public bool increase = true;

    void Update()
    {
        if (!isDown) return;

        // Pausing the level drops the hold, so the button must be pressed again after resuming.
        if (LevelController.Instance.IsPaused)
        {
            isDown = false;
            return;
        }

        if (increase)
        {
            CalibrationSlider.Instance.IncreaseDelay();
        }
        else
        {
            CalibrationSlider.Instance.DecreaseDelay();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDown = false;
    }
}
