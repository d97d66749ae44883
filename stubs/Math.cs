// Stand-in for the Unity engine's math types (UnityEngine): Vector3, Quaternion, Mathf, Random,
// Color.
using System;

namespace UnityEngine;
public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);

    public float sqrMagnitude => Dot(this, this);
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    /// <summary>
    /// A zero vector gives 90 degrees here, since it normalizes to zero; Unity's Vector3.Angle
    /// returns 0 for it.
    /// </summary>
    public static float Angle(Vector3 a, Vector3 b) => MathF.Acos(Math.Clamp(Dot(a.normalized, b.normalized), -1, 1)) * 57.29578f;
}

public struct Quaternion {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v) {
        Vector3 axis = new Vector3(q.x, q.y, q.z);
        Vector3 t = Vector3.Cross(axis, v) * 2;
        return v + t * q.w + Vector3.Cross(axis, t);
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    private static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    private static Quaternion Normalize(Quaternion q) {
        float length = MathF.Sqrt(Dot(q, q));
        return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
    }

    public static float Angle(Quaternion a, Quaternion b) => MathF.Acos(MathF.Min(MathF.Abs(Dot(a, b)), 1)) * 2 * 57.29578f;

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
        t = Math.Clamp(t, 0, 1);
        float sign = Dot(a, b) < 0 ? -1 : 1;
        return Normalize(new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t,
            a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t));
    }

    public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
        from = from.normalized;
        Vector3 axis = Vector3.Cross(from, to.normalized);
        float w = 1 + Vector3.Dot(from, to.normalized);
        if (w < 1e-6f) {
            // Opposite directions: half a turn about any axis across them.
            axis = Vector3.Cross(from, MathF.Abs(from.x) < 0.9f ? Vector3.right : Vector3.forward);
            w = 0;
        }
        return Normalize(new Quaternion(axis.x, axis.y, axis.z, w));
    }

    // A yaw to the heading, then a pitch to the direction: no roll, up stays up.
    public static Quaternion LookRotation(Vector3 forward) {
        Vector3 heading = new Vector3(forward.x, 0, forward.z);
        if (heading.sqrMagnitude < 1e-8f) heading = Vector3.forward;
        return FromToRotation(heading, forward) * FromToRotation(Vector3.forward, heading);
    }
}

public static class Mathf {
    public const float Infinity = float.PositiveInfinity;
    public static float Min(float a, float b) => MathF.Min(a, b);
    /// <summary>
    /// Math.Clamp throws when min is greater than max; Unity's Mathf.Clamp returns a value without
    /// throwing.
    /// </summary>
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
}

public static class Random {
    private static readonly System.Random random = new System.Random();
    /// <summary>
    /// max is never returned, since NextDouble stays below 1; Unity's float Range can return max.
    /// </summary>
    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
}

public struct Color {
    public float r, g, b, a;
    public static Color blue => new Color { b = 1, a = 1 };
}
