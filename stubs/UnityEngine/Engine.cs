// Stand-in for the rest of the Unity engine that the scripts use: time, screen, input, the
// application and its saved settings, the log, the camera, assets, renderers, particles, audio,
// canvases, 2D physics components and the inspector attributes. Plain holders of their values,
// except where the scripts rely on the engine's behaviour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A frame is 1/60 s; deltaTime is scaled by timeScale, unscaledDeltaTime is not.
    /// </summary>
    public static class Time
    {
        public const float FrameLength = 1 / 60f;

        public static float timeScale = 1;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }

        internal static void Reset()
        {
            timeScale = 1;
            time = deltaTime = unscaledDeltaTime = 0;
        }

        internal static void Advance()
        {
            unscaledDeltaTime = FrameLength;
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 in this stub, unlike Unity, where width and height report the
        /// actual screen or window size in pixels.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    /// <summary>
    /// The host sets, for one frame, mouse button 0 down with a position, or a key down.
    /// </summary>
    public static class Input
    {
        private static bool mouseDown;
        private static KeyCode keyDown;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Only the left button, 0, can read as pressed in this stub; Unity also reports the right
        /// (1) and middle (2) buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDown;

        public static void PressMouse(Vector3 position)
        {
            mouseDown = true;
            mousePosition = position;
        }

        public static void PressKey(KeyCode key) => keyDown = key;

        internal static void Clear()
        {
            mouseDown = false;
            keyDown = KeyCode.None;
        }
    }

    public static class Application
    {
        public static int targetFrameRate;

        /// <summary>
        /// PERSISTENT_DATA_PATH, else save/ in the current folder; created when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                path = string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "save") : path;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only sets a flag in this stub, unlike Unity, where Quit closes the running player.
        /// </summary>
        public static void Quit() => PlayerLoop.QuitRequested = true;
    }

    /// <summary>
    /// Kept in a file in the persistent data folder, written on every set.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        public static int GetInt(string key, int defaultValue = 0) =>
            Read().TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value.ToString();
            File.WriteAllLines(FilePath, prefs.Select(x => x.Key + "=" + x.Value));
        }

        private static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(x => x.Split('=')).ToDictionary(x => x[0], x => x[1])
            : new Dictionary<string, string>();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum SystemLanguage
    {
        English = 10,
        Unknown = 42
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped in this stub; Unity keeps it in the attribute's header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped in this stub; Unity keeps them in the attribute's min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }

    /// <summary>
    /// An orthographic camera looking along +z.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;

        /// <summary>
        /// Takes the first camera found, whatever its tag, unlike Unity, which returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => PlayerLoop.FindObjectOfType<Camera>();

        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>
        /// The camera's rotation is ignored here, unlike Unity, where the result follows the
        /// camera's full transform.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x / Screen.width * 2 - 1) * orthographicSize * aspect,
                p.y + (screen.y / Screen.height * 2 - 1) * orthographicSize, p.z + screen.z);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>
        /// Left, right, bottom, top, near and far planes, their normals pointing inside.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Vector3 p = camera.transform.position;
            float w = camera.orthographicSize * camera.aspect, h = camera.orthographicSize;
            return new[]
            {
                new Plane(new Vector3(1, 0, 0), -(p.x - w)),
                new Plane(new Vector3(-1, 0, 0), p.x + w),
                new Plane(new Vector3(0, 1, 0), -(p.y - h)),
                new Plane(new Vector3(0, -1, 0), p.y + h),
                new Plane(new Vector3(0, 0, 1), -(p.z + camera.nearClipPlane)),
                new Plane(new Vector3(0, 0, -1), p.z + camera.farClipPlane)
            };
        }

        /// <summary>
        /// False when the box lies wholly behind any plane.
        /// </summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) => planes.All(plane => plane.GetDistanceToPoint(bounds.center + new Vector3(
            bounds.extents.x * Mathf.Sign(plane.normal.x), bounds.extents.y * Mathf.Sign(plane.normal.y), bounds.extents.z * Mathf.Sign(plane.normal.z))) >= 0);
    }

    public class Texture2D : Object
    {
        public readonly int width;
        public readonly int height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// A blank texture: every pixel is white.
        /// </summary>
        public Color GetPixel(int x, int y) => Color.white;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        /// <summary>
        /// The pivot is ignored in this stub, so bounds are always centred on the sprite's origin;
        /// in Unity the pivot shifts where the sprite's bounds lie.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
    }

    public class AudioClip : Object
    {
    }

    public class Gradient
    {
    }

    /// <summary>
    /// A straight line between two keys, flat outside them.
    /// </summary>
    public class AnimationCurve
    {
        private float timeStart, valueStart, timeEnd, valueEnd;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };

        public float Evaluate(float time) => Mathf.Lerp(valueStart, valueEnd, (time - timeStart) / (timeEnd - timeStart));
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        /// <summary>
        /// A unit square scaled by localScale, at the position.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.localScale);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                    return base.bounds;
                Vector3 size = sprite.bounds.size, scale = transform.localScale;
                return new Bounds(transform.position, new Vector3(size.x * scale.x, size.y * scale.y, size.z * scale.z));
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient;
        public float time = 0.1f;
        public float startWidth = 0.1f;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private Color startColor = Color.white;
        [SerializeField] private float startSpeedMax = 5;

        public MainModule main => new MainModule(this);

        /// <summary>
        /// Emit, Play and Stop do nothing in this stub; in Unity they spawn, start and stop
        /// particles.
        /// </summary>
        public void Emit(int count)
        {
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Writes through to its particle system, as the engine's module does.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get => system.startColor;
                set => system.startColor = value.color;
            }

            public MinMaxCurve startSpeed
            {
                get => new MinMaxCurve { constantMax = system.startSpeedMax };
                set => system.startSpeedMax = value.constantMax;
            }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        public struct MinMaxCurve
        {
            public float constantMax;
        }
    }

    /// <summary>
    /// The speaker: playing writes "Sound: clip name" unless muted.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool mute;

        /// <summary>
        /// Both the source's volume and volumeScale are ignored here, unlike Unity, which scales
        /// the clip's loudness by them.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (!mute)
                Debug.Log("Sound: " + oneShot.name);
        }

        public void Play()
        {
            if (!mute)
                Debug.Log("Sound: " + clip.name);
        }

        public void Stop()
        {
        }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        public abstract Bounds bounds { get; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.localScale;
                return new Bounds(transform.position + new Vector3(offset.x * scale.x, offset.y * scale.y),
                    new Vector3(size.x * Math.Abs(scale.x), size.y * Math.Abs(scale.y)));
            }
        }
    }

    public class Collision2D
    {
        public Collision2D(Collider2D collider, Vector2 point)
        {
            this.collider = collider;
            contacts = new[] { new ContactPoint2D { point = point } };
        }

        public Collider2D collider { get; }
        public ContactPoint2D[] contacts { get; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }
}
