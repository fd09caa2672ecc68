using UnityEngine;
using UnityEngine.UI;

public class PerfectComboText : MonoBehaviour
{
	public static PerfectComboText Instance;

	public Text comboText;
	public Text multiplierText;

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		UpdateMultiplierText();
		UpdateVisibility();
	}

	/// <summary>
	/// Writes the score multiplier (doubled while the special runs)
	/// </summary>
	public void UpdateMultiplierText()
	{
		multiplierText.text = "x" + LevelController.Instance.Multiplier;
	}

	/// <summary>
	/// Shows the perfect combo from two perfect hits in a row, and the multiplier while it counts
	/// </summary>
	public void UpdateVisibility()
	{
		int combo = LevelController.Instance.PerfectCombo;

		comboText.text = combo.ToString();
		comboText.gameObject.SetActive(combo > 1);
		multiplierText.gameObject.SetActive(LevelController.Instance.Multiplier > 1);
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
