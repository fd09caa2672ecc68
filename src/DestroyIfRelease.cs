/*
 * Removes its GameObject at Awake unless SuperTiles.IsDebug is true.
 */
using UnityEngine;

public class DestroyIfRelease : MonoBehaviour
{
    void Awake()
    {
        if (!SuperTiles.IsDebug) {
            Destroy(gameObject);
        }
    }
}
