// Stand-in for UnityEngine (Unity engine): Resources. What the program registered under a path
// (StandIn.Player.RegisterResource) is returned; art that nobody registered is a blank placeholder.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> placeholders = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o;
            if (Player.resources.TryGetValue(path, out o) && Object.Alive(o))
            {
                if (systemTypeInstance.IsInstanceOfType(o)) return o;
                if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
                if (o is Component c && systemTypeInstance == typeof(GameObject)) return c.gameObject;
                return null;
            }
            // Unity gives null for a path with no asset; here sprites, textures, materials, audio
            // clips, fonts, mixers and shaders still come back as placeholders.
            return Placeholder(path, systemTypeInstance);
        }

        /// <summary>
        /// The asset is loaded at once, inside this call, whereas Unity's LoadAsync loads it over
        /// later frames.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { asset = Load<T>(path) }; }

        public static Object GetBuiltinResource(Type type, string path) { return Load(path, type); }

        // A blank stand-in for art: one per path and type, so loading twice gives the same object.
        static Object Placeholder(string path, Type type)
        {
            Object o;
            if (placeholders.TryGetValue((path, type), out o) && Object.Alive(o)) return o;
            if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(4, 4);
            else if (type == typeof(Material)) o = new Material(Shader.Find("Sprites/Default"));
            else if (type == typeof(AudioClip) || type == typeof(Font) || type == typeof(AudioMixer) || type == typeof(Shader)) o = (Object)Activator.CreateInstance(type, true);
            else return null;
            int slash = path.LastIndexOf('/');
            o.name = slash < 0 ? path : path.Substring(slash + 1);
            placeholders[(path, type)] = o;
            return o;
        }

        internal static void Clear() { placeholders.Clear(); }
    }
}
