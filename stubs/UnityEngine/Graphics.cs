// Stand-in for Unity's rendering types (textures, sprites, materials, shaders, meshes, renderers, cameras,
// lights, RenderSettings): plain, they keep the values they are given and draw nothing. Meshes keep their
// real vertices and bounds, and the camera's projection and screen/world conversions are real math.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { public int width { get; set; } public int height { get; set; } }
    public class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }

    public sealed class Sprite : Object
    {
        Rect rect;
        Vector2 pivotNormalized;
        float pixelsPerUnit;
        Sprite() { }
        /// <summary>The sprite's box in its own space, in world units.</summary>
        internal Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((0.5f - pivotNormalized.x) * size.x, (0.5f - pivotNormalized.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }
        /// <summary>Makes a sprite from a part of a texture (the host's blank placeholder art).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { rect = rect, pivotNormalized = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "Sprite" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        Shader() { }
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        // Kept in a struct so that Instantiate copies it; the tables are immutable, so copies may share them.
        struct Tables { public ImmutableDictionary<int, object> props; public ImmutableHashSet<string> keywords; }
        Tables tables = new Tables { props = ImmutableDictionary<int, object>.Empty, keywords = ImmutableHashSet<string>.Empty };

        Material() { }
        public Material(Shader shader) { this.shader = shader; name = "Material"; }
        public Material(Material source) { shader = source.shader; name = source.name; tables = source.tables; }
        public Shader shader { get; set; }
        /// <summary>The "_Color" property.</summary>
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>True once the property has a value (no shaders ship, so a value set by the host stands for one).</summary>
        public bool HasProperty(int nameID) => tables.props.ContainsKey(nameID);
        public void SetFloat(int nameID, float value) => tables.props = tables.props.SetItem(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => tables.props.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => tables.props = tables.props.SetItem(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => tables.props.TryGetValue(nameID, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void EnableKeyword(string keyword) => tables.keywords = tables.keywords.Add(keyword);
        public string[] enabledKeywords => tables.keywords.ToArray();
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];

        public Mesh() { name = ""; }
        // Arrays are copied in and out, as Unity does, so a copied mesh never shares them.
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])(value ?? new int[0]).Clone(); }

        /// <summary>The box around the vertices (always current).</summary>
        public Bounds bounds
        {
            get
            {
                if (verts.Length == 0) return new Bounds();
                Vector3 mn = verts[0], mx = verts[0];
                foreach (var v in verts) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
                var b = new Bounds(); b.SetMinMax(mn, mx); return b;
            }
        }
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        Material mat, instanceMade;
        int instanceFor;
        public bool enabled { get; set; } = true;
        /// <summary>The renderer's own copy of its material, made on first read, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (mat == null || instanceFor != GetInstanceID() || !ReferenceEquals(instanceMade, mat))
                {
                    mat = mat != null ? new Material(mat) { name = mat.name + " (Instance)" } : new Material((Shader)null) { name = "Default-Material (Instance)" };
                    instanceMade = mat; instanceFor = GetInstanceID();
                }
                return mat;
            }
            set => mat = value;
        }
        /// <summary>World box of what the renderer draws.</summary>
        public Bounds bounds => WorldBox(transform, LocalBounds());
        internal virtual Bounds LocalBounds() => new Bounds();

        internal static Bounds WorldBox(Transform t, Bounds local) => WorldBox(t.localToWorldMatrix, local);
        internal static Bounds WorldBox(Matrix4x4 m, Bounds local)
        {
            Vector3 mn = local.min, mx = local.max;
            var b = new Bounds(m.MultiplyPoint3x4(mn), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds() => GetComponent<MeshFilter>()?.mesh?.bounds ?? new Bounds();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        internal override Bounds LocalBounds() => sprite != null ? sprite.bounds : new Bounds();
    }

    public sealed class Light : Behaviour { }

    public static class RenderSettings
    {
        static RenderSettings() { Host.ResetHooks += () => skybox = null; }
        public static Material skybox { get; set; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public sealed class Camera : Behaviour
    {
        Matrix4x4? customProjection;
        float? customAspect;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => Host.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        int pixelWidth => Screen.width;
        int pixelHeight => Screen.height;
        public float aspect { get => customAspect ?? (float)Screen.width / Screen.height; set => customAspect = value; }

        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => customProjection = value;
        }
        public void ResetProjectionMatrix() => customProjection = null;

        /// <summary>World to camera space, which looks down -z as in Unity.</summary>
        internal Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }

        static Vector4 Mul(Matrix4x4 m, Vector4 v) => new Vector4(
            m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
            m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
            m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
            m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);

        /// <summary>Viewport x and y run 0..1 across the view; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = Mul(projectionMatrix, new Vector4(view.x, view.y, view.z, 1f));
            float w = Mathf.Abs(clip.w) < 1e-12f ? 1e-12f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        /// <summary>A ray from the near plane through a screen pixel.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float nx = position.x / pixelWidth * 2f - 1f, ny = position.y / pixelHeight * 2f - 1f;
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            Vector3 Unproject(float nz)
            {
                var p = Mul(inv, new Vector4(nx, ny, nz, 1f));
                return new Vector3(p.x, p.y, p.z) / p.w;
            }
            var near = Unproject(-1f);
            return new Ray(near, Unproject(1f) - near);
        }
        /// <summary>The world point under a screen pixel, position.z world units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var ray = ScreenPointToRay(position);
            var forward = transform.forward;
            float along = Vector3.Dot(ray.direction, forward);
            if (Mathf.Abs(along) < 1e-12f) return ray.origin;
            return ray.GetPoint((position.z - Vector3.Dot(ray.origin - transform.position, forward)) / along);
        }
    }
}
