/*
 * Lets the ContentSizeFitter resize its RectTransform for a single frame and then disables it.
 * Layout therefore runs once at Start, and again only when UpdateSize is called after the content
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ContentSizeFitter))]
public class ContentFitter : MonoBehaviour
{
    ContentSizeFitter fitter;

    void Awake() {
        fitter = GetComponent<ContentSizeFitter>();
    }

    void Start()
    {
        UpdateSize();
    }

    public void UpdateSize() {
        StartCoroutine(UpdateSizeOnFrame());
    }

    IEnumerator UpdateSizeOnFrame() {
        fitter.enabled = true;

        yield return new WaitForEndOfFrame();

        fitter.enabled = false;
    }
}
