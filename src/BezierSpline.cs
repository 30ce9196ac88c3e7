using UnityEngine;

/// <summary>
/// A path of cubic Bezier curves joined end to end (control points 0-3, 3-6, ...), in local space.
/// </summary>
public class BezierSpline : MonoBehaviour
{
    public Vector3[] points = new Vector3[]
    {
        new Vector3(1f, 0f, 0f),
        new Vector3(2f, 0f, 0f),
        new Vector3(3f, 0f, 0f),
        new Vector3(4f, 0f, 0f)
    };

    public int ControlPointCount
    {
        get { return points.Length; }
    }

    public void SetControlPoint(int index, Vector3 point)
    {
        points[index] = point;
    }

    /// <summary>The world point at t (0 to 1) along the whole spline.</summary>
    public Vector3 GetPoint(float t)
    {
        int curveCount = (points.Length - 1) / 3;
        int i;
        if (t >= 1f)
        {
            t = 1f;
            i = points.Length - 4;
        }
        else
        {
            t = Mathf.Clamp01(t) * curveCount;
            int curve = (int)t;
            t -= curve;
            i = curve * 3;
        }
        return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
    }
}
