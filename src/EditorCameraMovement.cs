/*
 * Gives the editor camera middle-mouse panning and scroll-wheel zoom while the game is in editor
 * mode. Start stores the single instance, which the static methods use to switch to a top-down
 * background view and to read the zoom.
 */
using UnityEngine;

public class EditorCameraMovement : MonoBehaviour 
{
    static EditorCameraMovement ourEditorCameraMovement;
    private Camera ourCameraComponent;
    public Transform ourCamera;

    public float moveSpeed = 10;
    public float zoomSpeed = 100;
    public float minZoom = 0.5f;
    public float maxZoom = 30;

    void Start()
    {
        ourCameraComponent = GetComponentInChildren<Camera>();
        ourEditorCameraMovement = this;
    }

    void Update()
    {
        if(GameManager.GetGameMode() == GameMode.editor)
        {
            MoveCamera();
            ZoomCamera();
        }
    }

    public static void EnableBackgroundMode(bool enable)
    {
        if(enable)
        {
            ourEditorCameraMovement.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
            ourEditorCameraMovement.transform.position = new Vector3(0, 100, 0);
        }
        else
        {
            ourEditorCameraMovement.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
            ourEditorCameraMovement.transform.position = new Vector3(0, 0, -10);
        }
    }

    public static float CameraZoomDistance()
    {
        // Returns 0 until Start has stored the instance.
        if(ourEditorCameraMovement)
            return ourEditorCameraMovement.ourCameraComponent.orthographicSize;
        else
            return 0;
    }

	private void MoveCamera()
    {
        if (InputManager.GetMouseButton(2))
        {
            // Subtracting the mouse delta drags the view along with the cursor, and scaling by
            // orthographicSize keeps panning in step with how far the camera is zoomed out.
            ourCamera.localPosition -= new Vector3(InputManager.GetAxis("Mouse X"), InputManager.GetAxis("Mouse Y"), 0) * moveSpeed * ourCameraComponent.orthographicSize;
        }
    }

    private void ZoomCamera()
    {
        ourCameraComponent.orthographicSize += InputManager.GetAxis("Mouse ScrollWheel") * zoomSpeed;
        // Example with default settings: size 5 plus a 0.1 scroll times 100 gives 15, within the
        // 0.5 to 30 range.
        ourCameraComponent.orthographicSize = Mathf.Clamp(ourCameraComponent.orthographicSize, minZoom, maxZoom);
    }
}
