/*
 * Reads image bytes from disk or from the assembly, decodes them, and returns a texture set up for
 * the money meshes, or null after logging an error.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace CurrencyChanger2;

// Loads a texture either from the embedded assets or from a custom PNG in the
// custom image folder.
public static class TextureLoader
{
    public static Texture2D? Load(string name, string customFileName)
    {
        byte[]? bytes;
        // Only the exact name CUSTOM reads from disk. Otherwise customFileName appears only in the
        // decode error message.
        if (name == "CUSTOM")
        {
            string path = Path.Combine(Plugin.CustomImagePath, customFileName + ".png");
            if (!File.Exists(path))
            {
                Plugin.StaticLogger.LogError("Custom texture not found: " + path);
                return null;
            }
            bytes = File.ReadAllBytes(path);
        }
        else
        {
            using Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            if (stream == null)
            {
                Plugin.StaticLogger.LogError("Embedded texture not found: " + name);
                return null;
            }
            using MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            bytes = memory.ToArray();
        }

        // The 2×2 size is a placeholder, because LoadImage resizes the texture to match the image.
        Texture2D texture = new Texture2D(2, 2);
        if (!ImageConversion.LoadImage(texture, bytes))
        {
            Plugin.StaticLogger.LogError($"Could not decode texture {name} ({customFileName})");
            UnityEngine.Object.Destroy(texture);
            return null;
        }
        texture.name = "CurrencyChanger_" + name;
        // Clamp keeps the edge texels, which the bill sides sample, from blending with the
        // opposite edge.
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.anisoLevel = 4;
        texture.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return texture;
    }
}
