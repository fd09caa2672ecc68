/*
 * Cancel button on the loading overlay prefab, forwarding to LoadingController.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingCanvasController : MonoBehaviour
{
    public Text text;
    public GameObject cancelButton;

    public void CancelLoading()
    {
        LoadingController.Instance.Cancel();
    }
}
