// A plain stand-in for the Unity engine (not Unity): vectors, Mathf, linear curves and the console.
namespace UnityEngine {
  using System;

  public struct Vector2 {
    public float x;
    public float y;

    public Vector2(float x, float y) {
      this.x = x;
      this.y = y;
    }
  }

  public struct Vector3 {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 one => new Vector3(1f, 1f, 1f);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
  }

  public static class Mathf {
    public const float Deg2Rad = (float)Math.PI / 180f;

    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Tan(float f) => (float)Math.Tan(f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
  }

  /// <summary>
  /// Holds one straight segment between two keys, where Unity's curve holds any number of keys.
  /// </summary>
  public class AnimationCurve {
    private float m_TimeStart, m_ValueStart, m_TimeEnd, m_ValueEnd;

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
      return new AnimationCurve { m_TimeStart = timeStart, m_ValueStart = valueStart, m_TimeEnd = timeEnd, m_ValueEnd = valueEnd };
    }

    public float Evaluate(float time) {
      return Mathf.Lerp(m_ValueStart, m_ValueEnd, (time - m_TimeStart) / (m_TimeEnd - m_TimeStart));
    }
  }

  public enum LogType { Error, Warning, Log }

  /// <summary>
  /// Writes to standard output behind a kind prefix, where Unity writes to its own console and log
  /// file.
  /// </summary>
  public static class Debug {
    public static void Log(object message) => Console.WriteLine("Log: " + message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
  }
}
