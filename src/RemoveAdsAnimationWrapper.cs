using UnityEngine;

public class RemoveAdsAnimationWrapper : MonoBehaviour
{
    public GameObject RegularWrapper;
    public GameObject IpadWrapper;

    // Start is called before the first frame update
    void Start()
    {
        // Width divided by height. 3:4 gives 0.75, which uses the iPad layout. 9:16 gives 0.5625,
        // which uses the regular one.
        var aspectRatio = (float) Screen.width / Screen.height;
        bool renderIPad = aspectRatio > 0.7f;

        RegularWrapper.SetActive(!renderIPad);
        IpadWrapper.SetActive(renderIPad);
    }
}
