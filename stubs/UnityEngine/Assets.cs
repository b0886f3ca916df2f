// Stand-in for Unity's sprites, textures, materials, renderers, layers, events, scenes and mouse:
// only what the plug-in, the game's stand-in and the host call. Nothing is drawn on screen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Apply does nothing in this stub, while Unity's Apply uploads the pixels to the graphics
    /// card.
    /// </summary>
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Object
    {
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new() { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name, while Unity returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        /// <summary>
        /// True only for a colour already stored by SetColor, while Unity asks the shader whether
        /// it declares the property.
        /// </summary>
        public bool HasProperty(string property) => _colors.ContainsKey(property);
        public Color GetColor(string property) => _colors.TryGetValue(property, out Color c) ? c : default;
        public void SetColor(string property, Color color) => _colors[property] = color;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public int sortingLayerID;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public struct LayerMask
    {
        /// <summary>The one fixed table of layer names; a layer's number is its index.</summary>
        private static readonly string[] Names =
            { "Default", "TransparentFX", "Ignore Raycast", "wall", "Water", "UI", "Player", "Projectile", "item", "weapon", "spell", "orb", "Ability", "RigidBodyAffector" };

        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in _listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Destroys the scene's objects (not those kept by DontDestroyOnLoad), then raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName)
        {
            // The whole load happens inside this call, while Unity completes a scene load on the
            // next frame.
            foreach (GameObject go in Object.Live.OfType<GameObject>().ToArray())
                if (!go.destroyed && !go.kept && go.transform.parent == null) go.DestroyTree();
            Engine.PendingDestroy.Clear();
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class Mouse
    {
        /// <summary>Null until the host sets one.</summary>
        public static Mouse current;
        public readonly Vector2Control scroll = new();
    }
}
