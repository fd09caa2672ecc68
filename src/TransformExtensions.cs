/*
 * Reparents a transform and resets its local position, rotation and scale, so it sits at the
 * parent's origin with the parent's orientation and scale.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void MoveToParentAndReset(this Transform t, Transform parent)
    {
        t.SetParent(parent);
        t.Reset();
    }

    public static void Reset(this Transform t)
    {
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }
}
