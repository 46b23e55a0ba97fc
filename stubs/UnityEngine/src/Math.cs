// Stand-in for the Unity engine: vectors, rotations, colours, random numbers and a flat-ground
// physics, written from the callers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine {
  public static class Mathf {
    public const float PI = (float)Math.PI;
    public const float Infinity = float.PositiveInfinity;
    public const float NegativeInfinity = float.NegativeInfinity;
    public const float Deg2Rad = PI / 180f;
    public const float Rad2Deg = 180f / PI;
    public static readonly float Epsilon = float.Epsilon;

    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Asin(float f) => (float)Math.Asin(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int value) => Math.Abs(value);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Sign(float f) => f >= 0f ? 1f : -1f;
    public static float Floor(float f) => (float)Math.Floor(f);
    public static float Round(float f) => (float)Math.Round(f);
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    public static float MoveTowards(float current, float target, float maxDelta) =>
      Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
    public static bool Approximately(float a, float b) =>
      Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), Epsilon * 8f);
  }

  public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0f) { }

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 down => new Vector3(0f, -1f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public static Vector3 right => new Vector3(1f, 0f, 0f);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => Mathf.Sqrt(sqrMagnitude);
    public Vector3 normalized { get { var m = magnitude; return m > 1E-05f ? this / m : zero; } }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) =>
      new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    /// <summary>
    /// Unsigned angle in degrees.
    /// </summary>
    public static float Angle(Vector3 from, Vector3 to) {
      var d = Mathf.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
      return d < 1E-15f ? 0f : (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
    }

    public override bool Equals(object other) => other is Vector3 v && x == v.x && y == v.y && z == v.z;
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
  }

  public struct Quaternion {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    public static Quaternion operator *(Quaternion l, Quaternion r) => new Quaternion(
      l.w * r.x + l.x * r.w + l.y * r.z - l.z * r.y,
      l.w * r.y + l.y * r.w + l.z * r.x - l.x * r.z,
      l.w * r.z + l.z * r.w + l.x * r.y - l.y * r.x,
      l.w * r.w - l.x * r.x - l.y * r.y - l.z * r.z);

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      var u = new Vector3(q.x, q.y, q.z);
      var t = 2f * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }

    public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    /// <summary>
    /// Rotation by angle degrees around axis.
    /// </summary>
    public static Quaternion AngleAxis(float angle, Vector3 axis) {
      var n = axis.normalized;
      var h = angle * Mathf.Deg2Rad * 0.5f;
      var s = Mathf.Sin(h);
      return new Quaternion(n.x * s, n.y * s, n.z * s, Mathf.Cos(h));
    }

    /// <summary>
    /// Degrees; applied around z, then x, then y, as in the engine.
    /// </summary>
    public static Quaternion Euler(float x, float y, float z) =>
      AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
      var f = forward.normalized;
      // A zero forward gives identity silently here, whereas Unity also logs that the look
      // rotation viewing vector is zero.
      if (f == Vector3.zero) return identity;
      var r = Vector3.Cross(upwards, f).normalized;
      if (r == Vector3.zero) r = Vector3.Cross(Mathf.Abs(f.x) < 0.9f ? Vector3.right : Vector3.forward, f).normalized;
      var u = Vector3.Cross(f, r);
      // rotation matrix with columns r, u, f
      float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z;
      var trace = m00 + m11 + m22;
      if (trace > 0f) {
        var s = Mathf.Sqrt(trace + 1f) * 2f;
        return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
      }
      if (m00 > m11 && m00 > m22) {
        var s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
        return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
      }
      if (m11 > m22) {
        var s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
        return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
      }
      var s2 = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
      return new Quaternion((m02 + m20) / s2, (m12 + m21) / s2, 0.25f * s2, (m10 - m01) / s2);
    }

    /// <summary>
    /// Degrees in [0, 360), the inverse of Euler.
    /// </summary>
    public Vector3 eulerAngles {
      get {
        float m00 = 1f - 2f * (y * y + z * z), m02 = 2f * (x * z + w * y), m10 = 2f * (x * y + w * z);
        float m11 = 1f - 2f * (x * x + z * z), m12 = 2f * (y * z - w * x), m20 = 2f * (x * z - w * y);
        float m22 = 1f - 2f * (x * x + y * y);
        var ex = Mathf.Asin(Mathf.Clamp(-m12, -1f, 1f));
        var gimbal = Mathf.Abs(m12) > 0.9999f;
        var ey = gimbal ? Mathf.Atan2(-m20, m00) : Mathf.Atan2(m02, m22);
        var ez = gimbal ? 0f : Mathf.Atan2(m10, m11);
        return new Vector3(Deg360(ex), Deg360(ey), Deg360(ez));
      }
      set => this = Euler(value);
    }

    private static float Deg360(float rad) {
      var d = rad * Mathf.Rad2Deg % 360f;
      return d < 0f ? d + 360f : d;
    }

    public override bool Equals(object other) => other is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
  }

  public struct Matrix4x4 {
    public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

    public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };
  }

  public struct Color {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    public static Color white => new Color(1f, 1f, 1f);
    public static Color black => new Color(0f, 0f, 0f);
    public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f);

    public static implicit operator Color32(Color c) => new Color32(
      (byte)Mathf.Round(Mathf.Clamp01(c.r) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.g) * 255f),
      (byte)Mathf.Round(Mathf.Clamp01(c.b) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.a) * 255f));

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
  }

  public struct Color32 {
    public byte r, g, b, a;

    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
  }

  public static class ColorUtility {
    public static string ToHtmlStringRGBA(Color color) {
      Color32 c = color;
      return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
    }

  }

  public struct Rect {
    public float x { get; set; }
    public float y { get; set; }
    public float width { get; set; }
    public float height { get; set; }

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
  }

  public class RectOffset {
    public int left { get; set; }
    public int right { get; set; }
    public int top { get; set; }
    public int bottom { get; set; }

    public RectOffset() { }
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

    public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
  }

  public static class Random {
    private static System.Random rnd = new System.Random();

    /// <summary>
    /// This seeds System.Random, so a given seed yields a different sequence from the one Unity's
    /// own generator gives for that seed.
    /// </summary>
    public static void InitState(int seed) => rnd = new System.Random(seed);

    /// <summary>
    /// The maximum is left out.
    /// </summary>
    public static int Range(int minInclusive, int maxExclusive) =>
      minInclusive < maxExclusive ? rnd.Next(minInclusive, maxExclusive) : minInclusive > maxExclusive ? rnd.Next(maxExclusive + 1, minInclusive + 1) : minInclusive;

    /// <summary>
    /// Both ends are taken in.
    /// </summary>
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    /// <summary>
    /// In [0, 1], both ends taken in.
    /// </summary>
    public static float value => rnd.Next(0x1000001) / (float)0x1000000;

    public static Vector3 onUnitSphere {
      get {
        // uniform: z uniform in [-1, 1], angle uniform around it
        var z = Range(-1f, 1f);
        var a = Range(0f, 2f * Mathf.PI);
        var r = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
        return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
      }
    }

  }

  public struct LayerMask {
    private static readonly List<string> names = new List<string> {
      "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

    public int value { get; set; }

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

    /// <summary>
    /// Stand-in: layers 0-7 are the engine's built-in ones; any other name gets the next free
    /// layer the first time it is asked for (the game's own layers).
    /// </summary>
    public static int NameToLayer(string layerName) {
      if (string.IsNullOrEmpty(layerName)) return -1;
      if (!names.Contains(layerName) && names.Count < 32) names.Add(layerName);
      return names.IndexOf(layerName);
    }


    public static int GetMask(params string[] layerNames) {
      var mask = 0;
      foreach (var n in layerNames) {
        var layer = NameToLayer(n);
        if (layer >= 0) mask |= 1 << layer;
      }
      return mask;
    }
  }

  public struct RaycastHit {
    /// <summary>
    /// Only point exists here; Unity's hit also carries distance, normal and collider.
    /// </summary>
    public Vector3 point { get; set; }
  }

  /// <summary>
  /// Stand-in: the world is flat ground at y = 0, on every layer.
  /// </summary>
  public static class Physics {
    /// <summary>
    /// Unity's overloads without a mask use the default raycast layers, which leave out Ignore
    /// Raycast; here -1 lets every layer hit.
    /// </summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) =>
      Raycast(origin, direction, out hitInfo, Mathf.Infinity, -1);

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
      Raycast(origin, direction, out hitInfo, maxDistance, -1);

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
      hitInfo = default;
      var d = direction.normalized;
      // The mask only matters when it is 0; any other value hits the ground, while Unity tests the
      // mask against each collider's layer.
      if (layerMask == 0 || d.y >= 0f || origin.y < 0f) return false;
      var t = origin.y / -d.y;
      if (t > maxDistance) return false;
      hitInfo = new RaycastHit { point = origin + d * t };
      hitInfo.point = new Vector3(hitInfo.point.x, 0f, hitInfo.point.z);
      return true;
    }
  }
}
