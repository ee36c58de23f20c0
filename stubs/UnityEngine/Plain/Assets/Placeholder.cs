// Stand-in for the Unity engine: the blank art an asset bundle gives for an asset the host did not register.
using System;

namespace UnityEngine
{
    internal static class Placeholder
    {
        /// <summary>A blank object of the asked art type, named as asked; null for types that are not art (prefabs, data assets, text).</summary>
        public static Object Create(Type type, string name)
        {
            Object art;
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                art = new Texture2D(1, 1);
            }
            else if (type == typeof(Material))
            {
                art = new Material(Shader.Find("Standard"));
            }
            else if (type == typeof(Sprite))
            {
                art = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(Mesh) || type == typeof(AnimationClip) || type == typeof(RuntimeAnimatorController))
            {
                art = (Object)Activator.CreateInstance(type);
            }
            else if (type == typeof(AudioClip))
            {
                art = AudioClip.Create(name, 0, 1, 44100, false);
            }
            else if (type == typeof(Shader))
            {
                return Shader.Find(name);
            }
            else
            {
                return null;
            }
            art.name = name;
            return art;
        }
    }
}
