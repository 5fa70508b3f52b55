// Stand-in for the Bezier spline components: BezierSpline and SplineWalker.
using UnityEngine;

/// <summary>Joined cubic Bezier curves through local-space control points: 3 per curve plus 1.</summary>
public class BezierSpline : MonoBehaviour
{
    public Vector3[] points = new Vector3[0];

    /// <summary>The world point at t (0 start, 1 end) along the whole spline.</summary>
    public Vector3 GetPoint(float t)
    {
        int curves = (points.Length - 1) / 3;
        if (curves < 1) return transform.TransformPoint(points.Length > 0 ? points[0] : Vector3.zero);
        t = Mathf.Clamp01(t) * curves;
        int i = Mathf.Min((int)t, curves - 1);
        t -= i;
        i *= 3;
        float u = 1f - t;
        Vector3 p = points[i] * (u * u * u) + points[i + 1] * (3f * u * u * t) + points[i + 2] * (3f * u * t * t) + points[i + 3] * (t * t * t);
        return transform.TransformPoint(p);
    }
}

/// <summary>Moves its object along the spline, start to end in duration seconds, over and over.</summary>
public class SplineWalker : MonoBehaviour
{
    public BezierSpline spline;
    public float duration = 10f;
    float progress;

    void Update()
    {
        if (spline == null || duration <= 0f) return;
        progress = Mathf.Repeat(progress + Time.deltaTime / duration, 1f);
        transform.position = spline.GetPoint(progress);
    }
}
