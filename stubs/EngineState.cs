// Stand-in for the Unity engine's rendering, sound and UI types (UnityEngine, UnityEngine.UI): they
// hold state only (enabled flags, materials, the play count). Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere }

    public enum TextureFormat { RGBA32 }

    public enum FilterMode { Point, Bilinear }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class Shader : Object
    {
        private static readonly List<Shader> created = new List<Shader>();

        public Shader(string name)
        {
            this.name = name;
            created.Add(this);
        }

        /// <summary>Finds a shader the host created under that name.</summary>
        public static Shader Find(string name) => created.LastOrDefault(s => s && s.name == name);
    }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Reads a PNG's size from its header; false for other data.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Unity decodes PNG or JPG data into the texture's pixels and size. This stub only
            // reads a PNG's width and height from its header and keeps no pixels, so JPG data
            // returns false here.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)) return false;
            tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture };
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;

        /// <summary>
        /// Unity answers from the material's shader. Here only "_Color" is ever reported present.
        /// </summary>
        public bool HasProperty(string property) => property == "_Color";

        /// <summary>
        /// Unity returns the texture set under that property. This stub always returns null.
        /// </summary>
        public Texture GetTexture(string property) => null;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material own;

        public Material material { get => own ??= new Material(); set => own = value; }
        public Material[] materials => new[] { material };
    }

    public class TrailRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
    }

    public class Canvas : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public int plays;

        public void Play() => plays++;
    }

    public class Animator : Behaviour
    {
        public void Play(string stateName, int layer, float normalizedTime)
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
    }
}
