/*
 * Holds the calibration delay in seconds, clamps it to minDelay..maxDelay, saves it under
 * "calibration" and shows it on slider as a 0–1 fraction. Start loads the saved value or the
 * device default. Each SetDelay makes LevelController recalculate its music delay. Each pad press
 * adds delay minus the pad's TimeToPerfect to the last five samples, and their average is shown on
 * sugestionSlider. Start needs PadsManager and LevelController instances to exist.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CalibrationSlider : MonoBehaviour
{
    public static CalibrationSlider Instance;

    public Slider slider;
    public Slider sugestionSlider;

    [Range(0, 0.4f)]
    public float delay;

    public float DefaultDeviceDelay => androidDefault;

    public float minDelay = 0f;
    public float maxDelay = 0.4f;

    public float increaseAmount = 0.01f; // seconds per second

    public float editorDefault;
    public float androidDefault = 0.285f;
    public float iOSDefault = 0.285f;

    private List<float> lastDelays = new List<float>();

    private void Awake() {
        Instance = this;
    }

    void Start()
    {
        // Listen pad events to calculate delay from input
        PadsManager.Instance.onPadStart += OnPadStart;
        PadsManager.Instance.onPadFinish += OnPadFinish;

        float initialDelay;

        if (UserPreferences.ContainsFloat("calibration")) {
            initialDelay = UserPreferences.GetFloat("calibration", 0f);
        }
        else {
            initialDelay = DefaultDeviceDelay;
        }

        sugestionSlider.value = CalculateSliderValue(initialDelay);


        SetDelay(initialDelay);
    }

    void OnPadStart(Pad pad)
    {
        pad.onPress += OnPressPad;
    }

    void OnPadFinish(Pad pad)
    {
        pad.onPress -= OnPressPad;
    }

    float CalculateSliderValue(float delay) {
        // A delay of 0.285 in the 0–0.4 range gives 0.7125. Values outside the range clamp to 0 or
        // 1.
        float value = (delay - minDelay) / (maxDelay - minDelay);

        return Mathf.Clamp01(value);
    }

    void OnPressPad(Pad pad)
    {
        var time = pad.TimeToPerfect;
        var delay = this.delay - time;

        // Keeps at most five samples by dropping the oldest before adding.
        if (lastDelays.Count >= 5)
        {
            lastDelays.RemoveAt(0);
        }
        lastDelays.Add(delay);

        var average = lastDelays.Average();

        sugestionSlider.value = CalculateSliderValue(average);
    }

    public void RestoreDelayToDefault() {
        SetDelay(DefaultDeviceDelay);
    }

    public void SetDelay(float delay)
    {
        this.delay = delay;
        // UpdateSlider clamps the field first, so the saved value is in range even though the log
        // prints the raw argument.
        UpdateSlider();

        UserPreferences.SetFloat("calibration", this.delay);
        Debug.Log("Delay = " + delay);

        LevelController.Instance.RecalculateMusicDelay();
    }

    public void IncreaseDelay()
    {
        // Scaled by frame time, so a held button moves the delay by increaseAmount per second,
        // 0.01 s by default.
        SetDelay(delay + increaseAmount * Time.deltaTime);
    }

    public void DecreaseDelay()
    {
        SetDelay(delay - increaseAmount * Time.deltaTime);
    }

    void UpdateSlider()
    {
        delay = Mathf.Clamp(delay, minDelay, maxDelay);

        slider.value = CalculateSliderValue(delay);
    }

    void OnDestroy()
    {
        Instance = null;
    }
}
