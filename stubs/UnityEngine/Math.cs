// Engine stand-in (UnityEngine): Vector3, Quaternion, Ray, LayerMask, Color, Mathf, Random and Time, computing as the
// engine does.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        public Vector3 normalized
        {
            get
            {
                Vector3 result = this;
                result.Normalize();
                return result;
            }
        }

        public void Normalize()
        {
            float length = magnitude;
            this = length > 1E-05f ? this / length : zero;
        }

        public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        public static Vector3 Cross(Vector3 lhs, Vector3 rhs) =>
            new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
        public static Vector3 Scale(Vector3 lhs, Vector3 rhs) => new Vector3(lhs.x * rhs.x, lhs.y * rhs.y, lhs.z * rhs.z);
        public static Vector3 Lerp(Vector3 from, Vector3 to, float fraction) => LerpUnclamped(from, to, Mathf.Clamp01(fraction));
        public static Vector3 LerpUnclamped(Vector3 from, Vector3 to, float fraction) => from + (to - from) * fraction;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDelta)
        {
            Vector3 offset = target - current;
            float distance = offset.magnitude;
            return distance <= maxDelta || distance == 0f ? target : current + offset / distance * maxDelta;
        }

        public static Vector3 operator +(Vector3 lhs, Vector3 rhs) => new Vector3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
        public static Vector3 operator -(Vector3 lhs, Vector3 rhs) => new Vector3(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
        public static Vector3 operator -(Vector3 vector) => new Vector3(-vector.x, -vector.y, -vector.z);
        public static Vector3 operator *(Vector3 vector, float factor) => new Vector3(vector.x * factor, vector.y * factor, vector.z * factor);
        public static Vector3 operator /(Vector3 vector, float divisor) => new Vector3(vector.x / divisor, vector.y / divisor, vector.z / divisor);
        /// <summary>Near vectors count as equal, as in the engine.</summary>
        public static bool operator ==(Vector3 lhs, Vector3 rhs) => (lhs - rhs).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Vector3 vector && x == vector.x && y == vector.y && z == vector.z;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        /// <summary>
        /// Trailing zeros are dropped, so a vector prints as (1, 0, 0.5); Unity prints a fixed
        /// number of decimals for each component.
        /// </summary>
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis.Normalize();
            float half = angle * Mathf.Deg2Rad * 0.5f;
            float sine = (float)Math.Sin(half);
            return new Quaternion(axis.x * sine, axis.y * sine, axis.z * sine, (float)Math.Cos(half));
        }

        /// <summary>Rotation by z, then x, then y degrees, as the engine orders Euler angles.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            forward.Normalize();
            // A zero direction silently gives identity here, while Unity also logs that the look
            // rotation viewing vector is zero.
            if (forward == Vector3.zero)
                return identity;
            Vector3 right = Vector3.Cross(upwards, forward).normalized;
            if (right == Vector3.zero)
                right = Vector3.Cross(Vector3.forward, forward).normalized;
            Vector3 up = Vector3.Cross(forward, right);
            float m00 = right.x, m01 = up.x, m02 = forward.x;
            float m10 = right.y, m11 = up.y, m12 = forward.y;
            float m20 = right.z, m21 = up.z, m22 = forward.z;
            float trace = m00 + m11 + m22;
            Quaternion result;
            // Each branch divides by four times the largest component, which keeps the division away from zero.
            if (trace > 0f)
            {
                float fourW = (float)Math.Sqrt(trace + 1f) * 2f;
                result = new Quaternion((m21 - m12) / fourW, (m02 - m20) / fourW, (m10 - m01) / fourW, 0.25f * fourW);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float fourX = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                result = new Quaternion(0.25f * fourX, (m01 + m10) / fourX, (m02 + m20) / fourX, (m21 - m12) / fourX);
            }
            else if (m11 > m22)
            {
                float fourY = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                result = new Quaternion((m01 + m10) / fourY, 0.25f * fourY, (m12 + m21) / fourY, (m02 - m20) / fourY);
            }
            else
            {
                float fourZ = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                result = new Quaternion((m02 + m20) / fourZ, (m12 + m21) / fourZ, 0.25f * fourZ, (m10 - m01) / fourZ);
            }
            return result;
        }

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => new Quaternion(
            lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
            lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
            lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
            lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);

        public static Vector3 operator *(Quaternion rotation, Vector3 vector)
        {
            Vector3 axis = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 twiceCross = Vector3.Cross(axis, vector) * 2f;
            return vector + twiceCross * rotation.w + Vector3.Cross(axis, twiceCross);
        }

        /// <summary>
        /// As with Vector3, trailing zeros are dropped, unlike Unity's fixed number of decimals.
        /// </summary>
        public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###}, {w:0.###})";
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color green => new Color(0f, 1f, 0f);

        /// <summary>
        /// Trailing zeros are dropped here too, where Unity prints each channel with a fixed number
        /// of decimals.
        /// </summary>
        public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public static float Lerp(float from, float to, float fraction) => from + (to - from) * Clamp01(fraction);
        public static float Max(float lhs, float rhs) => lhs > rhs ? lhs : rhs;
        public static float Min(float lhs, float rhs) => lhs < rhs ? lhs : rhs;
        public static float Abs(float value) => Math.Abs(value);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    }

    /// <summary>Seeded, so a play script gives the same run each time.</summary>
    public static class Random
    {
        private static readonly System.Random s_random = new System.Random(1);
        public static float value => (float)s_random.NextDouble();
        /// <summary>
        /// NextDouble stays below 1, so max is never returned: Range(2, 4) lies in [2, 4) here,
        /// while Unity's float Range can return either end.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * value;
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        /// <summary>
        /// Always the fixed step, even in Update; Unity gives fixedDeltaTime only inside
        /// FixedUpdate and the real frame time elsewhere.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static int frameCount { get; internal set; }
        /// <summary>Counted in frames, so long runs do not drift.</summary>
        public static float time => frameCount * fixedDeltaTime;
    }
}
