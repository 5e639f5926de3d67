// Stand-in for UnityEngine's rendering and animation side (Renderer, Material, Shader, Texture2D, Sprite, Camera, Screen,
// Projector, ParticleSystem, Animator, Gizmos, ShaderVariantCollection): Unity itself can't be had here. Nothing is drawn;
// values that game code reads back are kept, and the Animator can move its object by root motion the player describes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, OpenGLES2 = 8, OpenGLES3 = 11 }
}

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Always 1920 by 1080 in this stub, unlike Unity, which reports the real screen or window
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        static readonly HashSet<string> _keywords = new HashSet<string>();
        static Shader() { Engine.Reset += () => { _floats.Clear(); _keywords.Clear(); }; }

        /// <summary>
        /// Any name gives a new Shader in this stub, unlike Unity, which returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void SetGlobalFloat(string name, float value) => _floats[name] = value;
        public static float GetGlobalFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
        public static void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        /// <summary>
        /// Only sets the flag in this stub; Unity compiles the collection's shader variants.
        /// </summary>
        public void WarmUp() => isWarmedUp = true;
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Copies only the name and shader here, while Unity's copy constructor also copies the
        /// source's property values.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
        }
        /// <summary>
        /// The value is dropped in this stub, unlike Unity, which stores it on the material.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        bool _instanced;
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; _instanced = false; } }
        public Material material
        {
            get
            {
                if (!_instanced && m_Material != null) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; _instanced = true; }
                return m_Material;
            }
            set { m_Material = value; _instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Projector : Behaviour { }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Does nothing in this stub; Unity starts emitting particles.
        /// </summary>
        public void Play() { }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        byte[] _png;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from a PNG or JPEG header, as Unity does on load; pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            _png = null;
            int w = 0, h = 0;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = Be(data, 16, 4); h = Be(data, 20, 4);
                _png = data;
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + Be(data, i + 2, 2))
                {
                    int m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = Be(data, i + 5, 2); w = Be(data, i + 7, 2); break; }
                }
            bool ok = w > 0 && h > 0;
            width = ok ? w : 8;
            height = ok ? h : 8;
            return ok;
        }

        // The bytes it was loaded from when they were PNG; otherwise a PNG of its size without pixel data.
        public byte[] EncodeToPNG()
        {
            if (_png != null) return _png;
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10 }, 0, 8);
            Chunk(ms, "IHDR", ToBe(width).Concat(ToBe(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static int Be(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = (v << 8) | d[at + i]; return v; }
        static byte[] ToBe(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            s.Write(ToBe(data.Length), 0, 4);
            s.Write(body, 0, body.Length);
            s.Write(ToBe((int)~crc), 0, 4);
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Rect, pivot and pixelsPerUnit are ignored here, unlike Unity, which builds the sprite
        /// from that region of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { name = texture ? texture.name : "" };
    }

    // Projection is a plain pinhole camera (60 degrees vertical view, clip planes 0.3 and 1000) over Screen's size,
    // looking along its transform's forward.
    public class Camera : Behaviour
    {
        /// <summary>
        /// These values are fixed for every camera here, while in Unity each camera has its own
        /// settable field of view and clip planes.
        /// </summary>
        internal const float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.InverseTransformPoint(position);
            float h = p.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * aspect;
            return new Vector3((p.x / w + 1f) * 0.5f * Screen.width, (p.y / h + 1f) * 0.5f * Screen.height, p.z);
        }
    }

    public static partial class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) => FrustumPlanes(camera.transform.position, camera.transform.rotation,
            Camera.fieldOfView, camera.aspect, Camera.nearClipPlane, Camera.farClipPlane);
    }

    public class Animator : Behaviour
    {
        [Serializable] public class RootMotionTerm { public string parameter; public Vector3 velocity; public float turn; }
        public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
        public float speed = 1f;
        // Stand-in only: what the controller's clips do to the root, as a blend: each term adds its parameter's value
        // (a bool counts 1) times a local-space velocity (units/s) and a turn about Y (degrees/s).
        public RootMotionTerm[] rootMotion = new RootMotionTerm[0];
        public Vector3 rootPosition { get; private set; }
        public Quaternion rootRotation { get; private set; } = Quaternion.identity;

        static Animator() { Engine.Update += () => { foreach (var a in FindObjectsOfType<Animator>()) if (a.enabled) a.Evaluate(); }; }

        public void SetBool(string name, bool value) => Parameters[name] = value;
        public bool GetBool(string name) => Parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => Parameters[name] = value;
        public void SetTrigger(string name) => Parameters[name] = true;
        /// <summary>
        /// Does nothing in this stub; in Unity it stops playback.
        /// </summary>
        public void Stop() { }

        // Runs once a frame after Update, as Unity's animation pass does: OnAnimatorMove takes the root motion if some
        // script on this object has it, otherwise the motion is applied.
        void Evaluate()
        {
            float dt = Time.deltaTime * speed, turn = 0f;
            var t = transform;
            var velocity = Vector3.zero;
            foreach (var term in rootMotion)
            {
                float k = Parameters.TryGetValue(term.parameter, out var v) ? (v is bool b ? (b ? 1f : 0f) : Convert.ToSingle(v)) : 0f;
                velocity += term.velocity * k;
                turn += term.turn * k;
            }
            rootPosition = t.position + t.rotation * (velocity * dt);
            rootRotation = t.rotation * Quaternion.Euler(0f, turn * dt, 0f);
            var receivers = GetComponents<MonoBehaviour>().Where(m => m.enabled && Engine.Method(m.GetType(), "OnAnimatorMove") != null).ToList();
            foreach (var m in receivers) Engine.Call(m, "OnAnimatorMove");
            if (receivers.Count == 0) { t.position = rootPosition; t.rotation = rootRotation; }
        }

        public override string ToString() => base.ToString() + " {" + string.Join(", ", Parameters.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}";
    }
}
