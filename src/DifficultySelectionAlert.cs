/*
 * Button handlers for a difficulty alert. Each Select method stores its difficulty on MainManager,
 * then confirms the alert through AlertManager with true. Cancel answers false and leaves the
 * difficulty unchanged.
 */
using UnityEngine;

public class DifficultySelectionAlert : MonoBehaviour
{

    public void SelectEasy() {
        MainManager.Instance.Difficulty = GameDifficulty.Easy;
        Continue();
    }

    public void SelectNormal() {
        MainManager.Instance.Difficulty = GameDifficulty.Normal;
        Continue();
    }

    public void SelectHard() {
        MainManager.Instance.Difficulty = GameDifficulty.Hard;
        Continue();
    }

    public void Continue() {
        AlertManager.Instance.ButtonClick(true);
    }

    public void Cancel() {
        AlertManager.Instance.ButtonClick(false);
    }
}
