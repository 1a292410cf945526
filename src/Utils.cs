/*
 * Helpers for files and captures: the persistent data folder, a screenshot of several cameras, and
 * writing a texture as PNG.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Utils
{
    public static string GetWritablePath()
    {
        return Application.persistentDataPath;
    }

    // Renders the cameras into one texture and reads the rect back.
    public static Texture2D CaptureScreenshot(List<Camera> cams, Rect rect)
    {
        RenderTexture rt = new RenderTexture((int)rect.width, (int)rect.height, 24);
        foreach (Camera cam in cams)
        {
            cam.targetTexture = rt;
            cam.Render();
            cam.targetTexture = null;
        }
        // ReadPixels reads from whichever RenderTexture is active, so rt is made active for the
        // read and cleared after, before it is destroyed.
        RenderTexture.active = rt;
        Texture2D texture = new Texture2D((int)rect.width, (int)rect.height);
        texture.ReadPixels(rect, 0, 0);
        RenderTexture.active = null;
        Object.Destroy(rt);
        return texture;
    }

    public static void SaveTexture(string path, Texture2D texture)
    {
        File.WriteAllBytes(path, texture.EncodeToPNG());
    }
}
