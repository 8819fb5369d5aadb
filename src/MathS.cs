using UnityEngine;

/// <summary>
/// Since Builtin unity functions create Garbage, it might be better to just create them in Util class
/// </summary>
public static class ValueExtensions
{
    /// <summary>
    /// Returns true if both floats are almost equals. Been used to determine Quaternion operations.
    /// </summary>
    /// <returns><c>true</c> if float 1 almost equals the specified float2; otherwise, <c>false</c>.</returns>
    /// <param name="float1">Float1.</param>
    /// <param name="float2">Float2.</param>
    public static bool AlmostEquals(this float float1, float float2)
    {
        // Because the tolerance is float.Epsilon, only values that are equal or differ by the
        // smallest denormal count as almost equal.
        return (Mathf.Abs(float1 - float2) <= float.Epsilon);
    }

    /// <summary>
    /// Determines whether this instance is similiar the specified float2 precision.
    /// </summary>
    /// <returns><c>true</c> if this instance is similiar the specified float2 precision; otherwise, <c>false</c>.</returns>
    /// <param name="float1">Float1.</param>
    /// <param name="float2">Float2.</param>
    /// <param name="precision">Precision.</param>
    public static bool IsSimiliar(this float float1, float float2, float precision)
    {
        // The precision bound is inclusive here. IsDifferanceLessThan below uses a strict
        // less-than.
        return (Mathf.Abs(float1 - float2) <= precision);
    }
    /// <summary>
    /// Determines whether this instance is differance less than the specified float2 precision.
    /// </summary>
    /// <returns><c>true</c> if this instance is differance less than the specified float2 precision; otherwise, <c>false</c>.</returns>
    /// <param name="float1">Float1.</param>
    /// <param name="float2">Float2.</param>
    /// <param name="precision">Precision.</param>
    public static bool IsDifferanceLessThan(this float float1, float float2, float precision)
    {
        return (Mathf.Abs(float1 - float2) < precision);
    }
}

// http://forum.unity3d.com/threads/using-vector3-as-rotator-in-unity.65822/
public static class Vector3Extensions
{
    //usage: myVector3.RotateX(angleInRadians);
    public static void RotateX(this ref Vector3 v, float angle)
    {
        // Standard 2D rotation of the (y, z) pair by angle radians.
        var sin = Mathf.Sin(angle);
        var cos = Mathf.Cos(angle);
        var ty = v.y;
        var tz = v.z;
        v.y = (cos * ty) - (sin * tz);
        v.z = (cos * tz) + (sin * ty);
    }

    //usage: myVector3.RotateY(angleInRadians);
    public static void RotateY(this ref Vector3 v, float angle)
    {
        // Rotation of the (x, z) pair. The sign order here differs from RotateX and RotateZ.
        var sin = Mathf.Sin(angle);
        var cos = Mathf.Cos(angle);
        var tx = v.x;
        var tz = v.z;
        v.x = (cos * tx) + (sin * tz);
        v.z = (cos * tz) - (sin * tx);
    }

    //usage: myVector3.RotateZ(angleInRadians);
    public static void RotateZ(this ref Vector3 v, float angle)
    {
        // Standard 2D rotation of the (x, y) pair by angle radians.
        var sin = Mathf.Sin(angle);
        var cos = Mathf.Cos(angle);
        var tx = v.x;
        var ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (cos * ty) + (sin * tx);
    }
}

/// <summary>
/// Garbage-free lerps; Lerp, Vector3Lerp and ColorLerp clamp t to [0, 1] like their Unity
/// counterparts, LerpUnclamped does not.
/// </summary>
public static class MathS
{
    public static float Lerp(float from, float to, float t)
    {
        if (t < 0f) t = 0f;
        else if (t > 1f) t = 1f;
        return from + (to - from) * t;
    }

    public static float LerpUnclamped(float from, float to, float t)
    {
        return from + (to - from) * t;
    }

    public static Vector3 Vector3Lerp(Vector3 from, Vector3 to, float t)
    {
        if (t < 0f) t = 0f;
        else if (t > 1f) t = 1f;
        return new Vector3(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t);
    }

    public static Color ColorLerp(Color from, Color to, float t)
    {
        if (t < 0f) t = 0f;
        else if (t > 1f) t = 1f;
        return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }
}
