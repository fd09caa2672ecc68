/*
 * Enables the listed LayoutGroups for one frame and then disables them. Their layout is computed
 * once at Start and again whenever UpdateLayouts is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExecuteLayoutsOnce : MonoBehaviour
{
    public LayoutGroup[] layouts = new LayoutGroup[1];
    void Start()
    {
        UpdateLayouts();
    }
    
    public void UpdateLayouts() {
        StartCoroutine(UpdateForOneFrame());
    }

    void SetLayoutsEnabled(bool enabled) {
        // Every element of layouts must be assigned, because a null entry throws here.
        foreach (var layout in layouts) {
            layout.enabled = enabled;
        }
    }

    IEnumerator UpdateForOneFrame() {
        SetLayoutsEnabled(true);
        yield return new WaitForEndOfFrame();
        SetLayoutsEnabled(false);
    }
}
