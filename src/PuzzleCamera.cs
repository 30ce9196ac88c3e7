using UnityEngine;

/// <summary>
/// The camera of puzzle mode: it frames the current level from the level's puzzle camera anchor.
/// In setup mode (the editor's camera mode) it is moved and zoomed to place that anchor.
/// </summary>
[RequireComponent(typeof(Camera))]
public class PuzzleCamera : MonoBehaviour
{
    public float distance = 50f;
    public float panSpeed = 0.05f;
    public float zoomSpeed = 10f;
    public float minZoom = 5f;
    public float maxZoom = 60f;

    private static PuzzleCamera instance;
    private static bool setupMode;
    private Camera puzzleCamera;

    void Awake()
    {
        instance = this;
        puzzleCamera = GetComponent<Camera>();
        puzzleCamera.orthographic = true;
        puzzleCamera.enabled = false;
    }

    public static Camera GetCamera()
    {
        return instance.puzzleCamera;
    }

    /// <summary>Shows the level from its anchor instead of the game camera.</summary>
    public static void Enter()
    {
        PuzzleCamAnchor anchor = Level.CurrentLevel().puzzleCamAnchor;
        Vector3 position = anchor.GetPosition();
        instance.transform.position = new Vector3(position.x, position.y, position.z - instance.distance);
        instance.puzzleCamera.orthographicSize = anchor.zoom;
        instance.puzzleCamera.enabled = true;
        if (CameraFollow.GetCamera())
        {
            CameraFollow.GetCamera().enabled = false;
        }
    }

    public static void Exit()
    {
        instance.puzzleCamera.enabled = false;
        if (CameraFollow.GetCamera())
        {
            CameraFollow.GetCamera().enabled = true;
        }
    }

    /// <summary>The camera shows the current level's anchor, which the editor's camera controls move and zoom.</summary>
    public static void EnterSetupMode()
    {
        setupMode = true;
        instance.puzzleCamera.enabled = true;
    }

    public static void ExitSetupMode()
    {
        setupMode = false;
        Exit();
    }

    void Update()
    {
        if (!setupMode || Level.CurrentLevel() == null)
        {
            return;
        }
        PuzzleCamAnchor anchor = Level.CurrentLevel().puzzleCamAnchor;
        if (InputManager.GetMouseButton(2))
        {
            Vector3 pan = new Vector3(InputManager.GetAxis("Mouse X"), InputManager.GetAxis("Mouse Y"), 0f) * panSpeed * puzzleCamera.orthographicSize;
            anchor.SetPosition(anchor.GetPosition() - pan);
        }
        anchor.zoom = Mathf.Clamp(anchor.zoom + InputManager.GetAxis("Mouse ScrollWheel") * zoomSpeed, minZoom, maxZoom);
        Vector3 position = anchor.GetPosition();
        transform.position = new Vector3(position.x, position.y, position.z - distance);
        puzzleCamera.orthographicSize = anchor.zoom;
    }
}
