/*
 * At Awake destroys the target's GameObject, or its own when target is unset, and then this
 * component.
 */
using UnityEngine;

using Object = UnityEngine.Object;

public class DestroyOnPlay : MonoBehaviour
{
    public Transform target;
    void Awake()
    {
        Destroy(target == null ? gameObject : target.gameObject);
        Destroy(this);
    }
}
