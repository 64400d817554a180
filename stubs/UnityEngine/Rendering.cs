// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// renderers, sprites, textures, materials and audio keep what they are given and draw or play nothing;
// Resources.Load reads the project's Resources/ folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private Material m_Material;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public string sortingLayerName
        {
            get => m_SortingLayerName;
            set => m_SortingLayerName = value;
        }

        /// <summary>
        /// Gives back the stored material itself; in Unity this getter makes and keeps a copy of
        /// the shared material for the renderer, so changes here reach every renderer that shares
        /// it.
        /// </summary>
        public Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        /// <summary>World bounds of what is drawn (rotation and scale applied).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null)
                {
                    return base.bounds;
                }
                Bounds local = m_Sprite.bounds;
                Vector3 min = local.min, max = local.max;
                var corners = new[]
                {
                    transform.TransformPoint(new Vector3(min.x, min.y)), transform.TransformPoint(new Vector3(max.x, min.y)),
                    transform.TransformPoint(new Vector3(max.x, max.y)), transform.TransformPoint(new Vector3(min.x, max.y)),
                };
                var b = new Bounds();
                b.SetMinMax(new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), transform.position.z),
                    new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), transform.position.z));
                return b;
            }
        }
    }

    public class Texture : Object
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public int width
        {
            get => m_Width;
            protected set => m_Width = value;
        }

        public int height
        {
            get => m_Height;
            protected set => m_Height = value;
        }
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Only the size is kept and no pixel data exists, unlike Unity's Texture2D, which
        /// allocates pixels here.
        /// </summary>
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        private Texture2D()
        {
        }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;
        [SerializeField] private float m_PixelsPerUnit = 100f;

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;

        /// <summary>Local bounds in units: the rect divided by pixelsPerUnit, around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_Rect.size / m_PixelsPerUnit;
                Vector2 centre = (m_Rect.size / 2 - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(centre, size);
            }
        }

        /// <summary>A sprite cut from texture by rect (pixels); pivot is normalized (0..1) within the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                name = texture != null ? texture.name : "",
            };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader of that name; Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader != null ? shader.name : "";
        }

        private Material()
        {
        }

        public Shader shader => m_Shader;
    }

    public sealed class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Frequency = 44100;

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The channels and stream arguments are dropped; length is still samples over
            // frequency, as in Unity, so 88200 samples at 44100 give 2 s.
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
        }
    }

    /// <summary>Plays nothing; keeps what it was asked to play (playLog, stand-in only) and for how long (isPlaying).</summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [NonSerialized] private double _playingUntil = -1;

        /// <summary>Stand-in only: every clip asked to play, in order.</summary>
        [NonSerialized] public readonly List<AudioClip> playLog = new List<AudioClip>();

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public bool isPlaying => _playingUntil >= Time.timeAsDouble;

        public void Play()
        {
            if (m_Clip == null)
            {
                return;
            }
            playLog.Add(m_Clip);
            _playingUntil = Time.timeAsDouble + m_Clip.length;
        }
    }

    /// <summary>An effect that shows nothing; it keeps its settings (main.duration) for the scripts that wait on it.</summary>
    public sealed class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;

        public MainModule main => new MainModule(this);

        /// <summary>A view of the system's main settings, as Unity's module struct is.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public float duration
            {
                get => _system.m_Duration;
                set => _system.m_Duration = value;
            }
        }
    }

    public static class Resources
    {
        /// <summary>Loads Resources/path.* beside the running assembly: Texture2D (size from the PNG header) or a
        /// Sprite of the whole texture; null when missing.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
            if (file == null)
            {
                return null;
            }
            Texture2D texture = ReadPng(file);
            if (texture == null)
            {
                return null;
            }
            texture.name = Path.GetFileName(path);
            if (typeof(T).IsAssignableFrom(typeof(Texture2D)))
            {
                return texture as T;
            }
            if (typeof(T) == typeof(Sprite))
            {
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) as T;
            }
            // Only PNG files become assets here: any other file gives null, and so does any T
            // other than a texture or Sprite, where Unity loads any asset type.
            return null;
        }

        private static Texture2D ReadPng(string file)
        {
            byte[] head = new byte[24];
            using (FileStream s = File.OpenRead(file))
            {
                if (s.Read(head, 0, 24) < 24 || head[1] != 'P' || head[2] != 'N' || head[3] != 'G')
                {
                    return null;
                }
            }
            int Int(int at) => head[at] << 24 | head[at + 1] << 16 | head[at + 2] << 8 | head[at + 3];
            return new Texture2D(Int(16), Int(20));
        }
    }

    /// <summary>Editor drawing aids: nothing is drawn, the host never calls OnDrawGizmos.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
