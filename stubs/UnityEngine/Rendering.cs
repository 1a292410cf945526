// Stand-in for the Unity engine's camera, sprites, textures, animator and UI (not Unity itself).
// No renderer: Camera.Render fills its target with the background colour and each active sprite
// as a solid rectangle; the rest only holds what the game sets.
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace UnityEngine
{
    // Orthographic, looking down z.
    public class Camera : Component
    {
        public float orthographicSize = 5;
        public Color backgroundColor;
        public RenderTexture targetTexture;

        /// <summary>
        /// This stub returns any active Camera, unlike Unity, which returns the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        // Nothing sets the aspect, so it is always the screen's and there is nothing to reset.
        public float aspect => (float)Screen.width / Screen.height;

        public void ResetAspect()
        {
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect, c.y + (p.y / Screen.height - 0.5f) * 2 * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2 * orthographicSize) + 0.5f, p.z - c.z);
        }

        public void Render()
        {
            RenderTexture t = targetTexture;
            Array.Fill(t.pixels, backgroundColor);
            foreach (SpriteRenderer s in Engine.Active<SpriteRenderer>())
            {
                Vector3 scale = s.transform.lossyScale, half = new Vector3(s.size.x * scale.x / 2, s.size.y * scale.y / 2);
                Vector3 min = WorldToViewportPoint(s.transform.position - half), max = WorldToViewportPoint(s.transform.position + half);
                for (int y = Math.Max(0, (int)(min.y * t.height)); y < Math.Min(t.height, max.y * t.height); y++)
                    for (int x = Math.Max(0, (int)(min.x * t.width)); x < Math.Min(t.width, max.x * t.width); x++)
                        t.pixels[y * t.width + x] = s.color;
            }
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1, 1, 1);
        public Vector2 size = Vector2.one;
    }

    public class Canvas : Component
    {
    }

    public class Animator : Component
    {
        Dictionary<string, int> integers = new Dictionary<string, int>();

        /// <summary>
        /// This stub stores any name, unlike Unity, which warns and sets nothing for a parameter
        /// the controller does not define.
        /// </summary>
        public void SetInteger(string name, int value) { integers[name] = value; }
        public int GetInteger(string name) => integers.GetValueOrDefault(name);
    }

    // Rows from the bottom, as Unity's.
    public class RenderTexture : Object
    {
        public static RenderTexture active;
        public int width, height;
        internal Color[] pixels;

        /// <summary>
        /// This stub ignores depth, unlike Unity, where it sets the depth buffer's bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    public class Texture2D : Object
    {
        public int width, height;
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // From RenderTexture.active.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active RenderTexture this stub throws, unlike Unity, which then reads from
            // the screen.
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < source.height; y++)
                for (int x = 0; x < source.width; x++)
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }

        public byte[] EncodeToPNG()
        {
            using SKBitmap bitmap = new SKBitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    bitmap.SetPixel(x, height - 1 - y, new SKColor((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255)));
                }
            using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color;
    }

    public class Image : Component
    {
        public Color color;
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text = "";
        public float fontSize;
    }
}
