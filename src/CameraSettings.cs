/*
 * A prop that a linked caller uses to move the camera. Its values hold an x, y, z offset and a
 * zoom duration, which ValuesGUI edits and Function applies through CameraFollow.SetOffset.
 */
using UnityEngine;

public class CameraSettings : Prop
{
    public Camera gameCamera;
    /// <summary>
    /// Copied into deCameraZoom at Initialize, together with zoomDuration, so that Reset can
    /// restore both.
    /// </summary>
    float cameraZoom = -10f;
    private Vector3 offset;
    float zoomDuration = 4f;

    float deCameraZoom;
    float deZoomDuration;
    public SpriteRenderer sprite;

    public override void Initialize()
    {
        selectionCollider = GetComponent<BoxCollider2D>();
        gameCamera = CameraFollow.GetCamera();
        sprite = GetComponent<SpriteRenderer>();

        deCameraZoom = cameraZoom;
        deZoomDuration = zoomDuration;
    }

    public override void Activate(bool activate)
    {
        isActivated = activate;
        // The selection collider is disabled while activated and enabled otherwise.
        selectionCollider.enabled = !activate;
    }

    public override int[] ValuesGUI(float scw, float sch, int[] values)
    {
        // An empty array is filled from the current offset and duration, truncated to int. An
        // offset of zero and a duration of 4 give {0, 0, 0, 4}.
        if(values.Length <= 0)
        {
            values = new int[] { (int)offset.x, (int)offset.y, (int)offset.z, (int)zoomDuration} ;
        }

        GUI.Label(new Rect(sch * 0.3f, 0, sch * 0.3f, sch * 0.05f), "X:  " + values[0]);
        // The slider ranges are x and y from -40 to 40, z from 2 to 200, and duration from 1 to 8.
        // Each float result is truncated by the int cast.
        values[0] = (int)GUI.HorizontalSlider(new Rect(0, 0, sch * 0.3f, sch * 0.05f), values[0], -40, 40);

        GUI.Label(new Rect(sch * 0.3f, sch * 0.05f, sch * 0.3f, sch * 0.05f), "Y:  " + values[1]);
        values[1] = (int)GUI.HorizontalSlider(new Rect(0, sch * 0.05f, sch * 0.3f, sch * 0.05f), values[1], -40, 40);

        GUI.Label(new Rect(sch * 0.3f, sch * 0.1f, sch * 0.3f, sch * 0.05f), "Z:  " + values[2]);
        values[2] = (int)GUI.HorizontalSlider(new Rect(0, sch * 0.1f, sch * 0.3f, sch * 0.05f), values[2], 2, 200);

        GUI.Label(new Rect(0, sch * 0.12f, sch * 0.35f, sch * 0.05f), "Duration:  " + values[3]);
        values[3] = (int)GUI.HorizontalSlider(new Rect(0, sch * 0.15f, sch * 0.3f, sch * 0.05f), values[3], 1, 8);
        return values;
    }

    public override void Reset()
    {
        cameraZoom = deCameraZoom;
        zoomDuration = deZoomDuration;
    }

    public override void Function(Objectt caller, int[] values)
    {
        // With an empty array, the offset and duration from the last call are reused. Reset
        // restores zoomDuration but not offset.
        if (values.Length > 0)
        {
            offset.x = values[0];
            offset.y = values[1];
            offset.z = values[2];
            zoomDuration = values[3];
        }
        CameraFollow.SetOffset(offset, zoomDuration);
    }
}
