/*
 * Plain stand-in for Unity's object model, not a renderer: game objects with a transform hierarchy
 * and components, Instantiate as a deep copy, Destroy, meshes, materials with property tables, and
 * textures decoded from PNG bytes with StbImageSharp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;
using StbImageSharp;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum PrimitiveType { Cube = 3 }

    public class Object : Il2CppObjectBase
    {
        private bool destroyed;
        private string objectName = "";

        public Object() : base(NewPointer()) { }
        public Object(IntPtr ptr) : base(ptr) { }

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        public static GameObject Instantiate(GameObject original) => original.CloneTree(null);

        /// <summary>
        /// The copy takes the original's local pose under the given parent.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent) => original.CloneTree(parent);

        /// <summary>
        /// Destroy acts at once here, while Unity waits until the end of the frame; a destroyed
        /// game object is only detached from its parent, and its components and children are not
        /// marked destroyed.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is Component component) component.gameObject.components.Remove(component);
            else if (obj is GameObject gameObject) gameObject.transform.SetParent(null);
        }

        /// <summary>
        /// A copy of the object's fields under a new native pointer.
        /// </summary>
        internal Object CloneFields()
        {
            // MemberwiseClone copies references as they are, so a cloned component still points at
            // objects of the original tree, whereas Unity's Instantiate remaps such references to
            // the copies.
            var copy = (Object)MemberwiseClone();
            copy.Pointer = NewPointer();
            return copy;
        }

        private static bool IsNull(Object? obj) => obj is null || obj.destroyed;

        public static bool operator ==(Object? a, Object? b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public override bool Equals(object? other) => other is Object obj ? this == obj : other is null && IsNull(this);
        public override int GetHashCode() => Pointer.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform(NewPointer()) { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Deactivating an active object calls OnDisable on the behaviours that it and its active
        /// children hold, as Unity does.
        /// </summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            // Activating calls no OnEnable here, unlike Unity.
            activeSelf = value;
            if (wasActive && !value) CallOnDisable(this);
        }

        private static void CallOnDisable(GameObject go)
        {
            foreach (Behaviour behaviour in go.components.OfType<Behaviour>().ToArray())
                behaviour.GetType().GetMethod("OnDisable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(behaviour, null);
            for (int i = 0; i < go.transform.childCount; i++)
                if (go.transform.GetChild(i).gameObject.activeSelf) CallOnDisable(go.transform.GetChild(i).gameObject);
        }

        /// <summary>
        /// Builds the component through its pointer constructor. A MonoBehaviour from outside the
        /// game must have been registered with ClassInjector first, as in the IL2CPP runtime.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(T).Assembly != typeof(GameObject).Assembly && !ClassInjector.IsRegistered(typeof(T)))
                throw new InvalidOperationException($"Type {typeof(T)} is not registered in Il2Cpp");
            // No Awake or OnEnable is called on the new component, unlike Unity.
            var component = (T)System.Activator.CreateInstance(typeof(T), NewPointer())!;
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T? GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var found = new List<T>();
            void Collect(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy) return;
                found.AddRange(go.components.OfType<T>());
                for (int i = 0; i < go.transform.childCount; i++) Collect(go.transform.GetChild(i).gameObject);
            }
            Collect(this);
            return found.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, Vector3.one) };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // A plain Collider is added here, where Unity gives a cube a BoxCollider.
            go.AddComponent<Collider>();
            return go;
        }

        /// <summary>
        /// Copies this object, its components' fields and its children. Without a parent the copy
        /// is a root at the original's world pose.
        /// </summary>
        internal GameObject CloneTree(Transform? parent)
        {
            // The root copy keeps the original name here, where Unity's Instantiate appends
            // (Clone); children keep their names in both.
            var copy = new GameObject(name) { activeSelf = activeSelf, hideFlags = hideFlags };
            foreach (Component component in components.Where(c => c is not Transform))
            {
                var clone = (Component)component.CloneFields();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.CloneTree(copy.transform);
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = parent == null ? transform.position : transform.localPosition;
            copy.transform.localRotation = parent == null ? transform.rotation : transform.localRotation;
            copy.transform.localScale = parent == null ? transform.lossyScale : transform.localScale;
            return copy;
        }
    }

    public class Component : Object
    {
        public Component(IntPtr ptr) : base(ptr) { }

        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T? GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T? GetComponentInChildren<T>() where T : class => GetComponentsInChildren<T>().FirstOrDefault();

        public T? GetComponentInParent<T>(bool includeInactive = false) where T : class
        {
            for (Transform? t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    if (t.GetComponent<T>() is T found) return found;
            return null;
        }
    }

    public class Behaviour : Component
    {
        public Behaviour(IntPtr ptr) : base(ptr) { }
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour(IntPtr ptr) : base(ptr) { }
    }

    public class Collider : Component
    {
        public Collider(IntPtr ptr) : base(ptr) { }
    }

    /// <summary>
    /// A local pose under a parent; world values are composed through the parents, with the
    /// scale taken per axis as Unity's lossyScale.
    /// </summary>
    public sealed class Transform : Component
    {
        private readonly List<Transform> children = new();

        public Transform(IntPtr ptr) : base(ptr) { }

        public Transform? parent { get; private set; }
        public int childCount => children.Count;
        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform GetChild(int index) => children[index];

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value : Divide(Quaternion.Inverse(parent.rotation) * (value - parent.position), parent.lossyScale);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public void SetParent(Transform? newParent) => SetParent(newParent, true);

        public void SetParent(Transform? newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
            localScale = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b) => new(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(MathF.Min(min.x, v.x), MathF.Min(min.y, v.y), MathF.Min(min.z, v.z));
                max = new Vector3(MathF.Max(max.x, v.x), MathF.Max(max.y, v.y), MathF.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Empty here; Unity computes the tangents from the mesh data.
        /// </summary>
        public void RecalculateTangents() { }
    }

    public sealed class MeshFilter : Component
    {
        public MeshFilter(IntPtr ptr) : base(ptr) { }

        public Mesh? sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Renderer(IntPtr ptr) : base(ptr) { }

        public Material?[] sharedMaterials { get; set; } = Array.Empty<Material?>();

        public Material? sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = sharedMaterials.Length == 0 ? new[] { value } : sharedMaterials.Select((m, i) => i == 0 ? value : m).ToArray();
        }

        /// <summary>
        /// The first use gives this renderer its own copy of the shared material.
        /// </summary>
        public Material material
        {
            get
            {
                Material? shared = sharedMaterial;
                if (shared is not null && ReferenceEquals(shared.owner, this)) return shared;
                // The copy keeps the shared material's name, where Unity adds (Instance) to it.
                var own = shared is null ? new Material(Shader.Find("Standard")) : new Material(shared);
                own.owner = this;
                sharedMaterial = own;
                return own;
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        public MeshRenderer(IntPtr ptr) : base(ptr) { }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Every name gives a new shader here, where Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object?> properties;
        private readonly HashSet<string> keywords;
        internal Renderer? owner;

        /// <summary>
        /// A new material starts with no properties, so HasProperty is false until a value is set,
        /// whereas in Unity it reports the shader's properties.
        /// </summary>
        public Material(Shader shader)
        {
            name = shader.name;
            properties = new Dictionary<string, object?>();
            keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object?>(source.properties);
            keywords = new HashSet<string>(source.keywords);
            color = source.color;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; } = Vector2.zero;

        public Texture? mainTexture
        {
            get => properties.GetValueOrDefault("_MainTex") as Texture;
            set => properties["_MainTex"] = value;
        }

        public bool HasProperty(string property) => properties.ContainsKey(property);
        public void SetTexture(string property, Texture? texture) => properties[property] = texture;
        public Texture? GetTexture(string property) => properties.GetValueOrDefault(property) as Texture;
        public void SetFloat(string property, float value) => properties[property] = value;
        public float GetFloat(string property) => properties.GetValueOrDefault(property) as float? ?? 0f;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Decodes PNG or JPG bytes and sizes the texture to the image; false for bytes that are no
        /// image.
        /// </summary>
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            try
            {
                // Only the size is kept; the decoded pixels are not stored in the texture, unlike
                // Unity's LoadImage.
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                texture.width = image.Width;
                texture.height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
