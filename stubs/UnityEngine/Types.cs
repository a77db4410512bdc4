// Stand-in for the Unity engine's value types, attributes and drawing helpers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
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

        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0); } }

        public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object other) { return other is Color && this == (Color)other; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode(); }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object other) { return other is Vector3 && this == (Vector3)other; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    /// <summary>Records what is drawn, as there is no renderer.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>The host's part: every cube drawn, with its colour, centre and size.</summary>
        public static readonly List<KeyValuePair<Color, Vector3[]>> Drawn = new List<KeyValuePair<Color, Vector3[]>>();

        public static void DrawCube(Vector3 center, Vector3 size)
        {
            Drawn.Add(new KeyValuePair<Color, Vector3[]>(color, new[] { center, size }));
        }
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    /// <summary>A texture held in memory as raw pixel data, rows bottom first.</summary>
    public class Texture2D : Object
    {
        byte[] data;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }

        public int height { get; private set; }

        public void LoadRawTextureData(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }

        public void Apply()
        {
        }

        /// <summary>The raw pixel data, as the renderer would upload it.</summary>
        public byte[] GetRawTextureData()
        {
            return data;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The engine's scene loading; this stand-in has one scene, built by the host.</summary>
    public static class SceneManager
    {
    }
}
