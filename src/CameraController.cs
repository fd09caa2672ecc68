using UnityEngine;

/// <summary>
/// Controller for the camera.
/// </summary>
[ExecuteInEditMode]
public class CameraController : MonoBehaviour
{

    private static CameraController _instance;
    public static Camera MainCamera {
        get { return Instance.Camera; }
    }
    public static CameraController Instance
    {
        // Falls back to a scene search when no instance is set, e.g. in edit mode before Awake
        // runs.
        get { return _instance ?? FindObjectOfType<CameraController>(); }
        set { _instance = value; }
    }

    private new Camera camera;
    public new Camera Camera { get { return camera; } }

    private Rect _cameraRect;

    /// Get the origin (lower left corner) in world space of the 
    /// camera's view port
    public Vector2 Origin { get { return Rect.min; } }
    /// Get the bounds of the camera's view, in world space
    public Rect Rect { get { return _cameraRect; } }
    /// Get the width of the camera's view, in world space
    public float Width { get { return Rect.width; } }
    /// Get the height of the camera's view in world space
    public float Height { get { return Rect.height; } }

    void Awake()
    {
        Instance = this;
        camera = GetComponent<Camera>();
        _cameraRect = GetScreenBounds(transform);
    }

    /// <summary>
    /// Gets the bounds of the camera, assuming that it is looking at the 
    /// calling object.
    /// </summary>
    public Rect GetScreenBounds(Transform transform)
    {
		var viewPortBounds = 
			new Vector2(0, 0);

		// Viewport (0,0) maps to the lower-left world corner.
		Vector3 screenBounds = camera.ViewportToWorldPoint(
            new Vector3(viewPortBounds.x, viewPortBounds.y, 0));

        // Width and height double the corner's distance from the origin, so this holds only for a
        // view centred on the origin. A corner at (-5,-3) gives a 10×6 rect.
        return new Rect(
                screenBounds.x, screenBounds.y // origin
                , Mathf.Abs(screenBounds.x * 2), Mathf.Abs(screenBounds.y * 2)); // widths
    }

    private void OnDestroy()
    {
        // Clears the slot only if it belongs to this instance.
        if(Instance == this)
            Instance = null;
    }
}
