/*
 * One indicator per season page. It takes enabledColor when SeasonRankController's page matches
 * its own and disabledColor otherwise, and a pointer press jumps to its page.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SeasonRankPageIndicator : MonoBehaviour, IPointerDownHandler
{
    Image image;

    public int page;

    public bool isEnabled
    {
        get { return SeasonRankController.Instance.Page == page; }
    }

    public Color disabledColor = Color.gray;
    public Color enabledColor = Color.red;

    void Start()
    {
        // The Image is cached here; UpdateContent relies on it.
        image = GetComponentInChildren<Image>();
        UpdateContent();
    }

    public void UpdateContent()
    {
        image.color = isEnabled ? enabledColor : disabledColor;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // SetCurrentPage ignores the page that is already current.
        SeasonRankController.Instance.SetCurrentPage(page);
    }
}
