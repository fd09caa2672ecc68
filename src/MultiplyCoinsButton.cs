/*
 * Shows the translated coin-reward text on a label and its shadow, using the configured multiplier
 * written as, for example, "3X".
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplyCoinsButton : MonoBehaviour
{
    public Text label;
    public Text shadowLabel;

    void Start()
    {
        int multiply = GameConfiguration.MultiplyCoins;
        string text = string.Format(LanguageManager.GetTranslatedText("app_coins_reward_count"), multiply + "X");

        label.text = text;
        shadowLabel.text = text;
    }
}
