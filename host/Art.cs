/*
 * Decides which asset types count as art and builds a minimal, empty object of such a type under a
 * given name. The objects are a 1x1 texture or sprite, an empty mesh, a silent one-second clip, a
 * Standard-shader material, or a font asset carrying a distance-field material. Callers test a
 * type with IsArt and then ask Blank for an object of it; types Blank does not handle give null.
 */
using System;
using Reptile;
using TMPro;
using UnityEngine;

namespace Host
{
    /// <summary>Blank placeholders for the art the scenes and assets reference: nothing is drawn or heard.</summary>
    public static class Art
    {
        public static bool IsArt(Type type)
        {
            // Texture and TMP_Asset match together with their subclasses, while the other types
            // match only exactly, so a subclass of Material or Mesh is not counted as art.
            return type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type) || type == typeof(Material)
                || type == typeof(AudioClip) || type == typeof(Mesh) || type == typeof(Shader) || typeof(TMP_Asset).IsAssignableFrom(type);
        }

        public static UnityEngine.Object Blank(Type type, string name)
        {
            UnityEngine.Object art;
            if (type == typeof(Sprite))
            {
                art = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(RenderTexture))
            {
                // This branch comes before the general Texture one, which would otherwise catch
                // RenderTexture and return a Texture2D that the generic overload could not cast
                // back.
                art = new RenderTexture(1, 1, 0, RenderTextureFormat.ARGB32);
            }
            else if (typeof(Texture).IsAssignableFrom(type))
            {
                art = new Texture2D(1, 1);
            }
            else if (type == typeof(Material))
            {
                art = new Material(Shader.Find("Standard"));
            }
            else if (type == typeof(AudioClip))
            {
                // 44100 samples at 44100 Hz make one second of silence in two channels, not
                // streamed.
                art = AudioClip.Create(name, 44100, 2, 44100, false);
            }
            else if (type == typeof(Mesh))
            {
                art = new Mesh();
            }
            else if (type == typeof(Shader))
            {
                // Returns whatever shader Shader.Find finds under the name, without renaming it;
                // Shader.Find gives null when no shader matches.
                return Shader.Find(name);
            }
            else if (typeof(TMP_Asset).IsAssignableFrom(type) && !type.IsAbstract)
            {
                // Abstract TMP_Asset types are excluded by the test above, because CreateInstance
                // cannot make them, so they fall through to null.
                TMP_Asset asset = (TMP_Asset)ScriptableObject.CreateInstance(type);
                asset.material = new Material(Shader.Find("TextMeshPro/Distance Field"));
                art = asset;
            }
            else
            {
                return null;
            }
            art.name = name;
            return art;
        }

        public static T Blank<T>(string name) where T : UnityEngine.Object
        {
            // A null from the untyped overload casts to null, so an unhandled T gives null instead
            // of throwing.
            return (T)Blank(typeof(T), name);
        }
    }
}
