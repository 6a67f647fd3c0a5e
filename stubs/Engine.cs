// Stand-in for the Unity engine (not Unity itself): time, input, settings, scenes, assets,
// renderers, physics queries, lights, particles and audio. Nothing is drawn or heard; each part
// records its state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }

    public static class Time
    {
        public static float time => (float)PlayerLoop.time;
        public static float deltaTime => PlayerLoop.FrameTime;
        /// <summary>
        /// unscaledDeltaTime returns the same frame time as deltaTime here, whereas Unity scales
        /// deltaTime by Time.timeScale and leaves unscaledDeltaTime unscaled.
        /// </summary>
        public static float unscaledDeltaTime => PlayerLoop.FrameTime;
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode
    {
        None,
        Mouse0,
        Mouse1
    }

    public static class Input
    {
        public static bool anyKeyDown => PlayerLoop.keyDown || PlayerLoop.mouseHeld;
        /// <summary>
        /// This stub reports Mouse0 as pressed on every frame the mouse is held and never reports
        /// any other key, whereas Unity's GetKeyDown is true only in the frame a key goes down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Mouse0 && PlayerLoop.mouseHeld;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        /// <summary>
        /// Only sets a flag, where Unity closes the player.
        /// </summary>
        public static void Quit() => PlayerLoop.QuitRequested = true;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this process's memory, unlike Unity, which keeps PlayerPrefs between
        /// sessions.
        /// </summary>
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public class Material : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[1];

        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value }.Concat(sharedMaterials.Skip(1)).ToArray();
        }

        public Material material
        {
            // Returns the shared material itself, whereas Unity's material getter creates and
            // returns a copy for this renderer.
            get => sharedMaterial;
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3[] corners = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    corners[i] = transform.TransformPoint(center + Vector3.Scale(size, corner));
                }

                Vector3 min = new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z));
                Vector3 max = new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z));
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public static class Physics
    {
        /// <summary>The box is taken axis-aligned; orientation is not used.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Bounds box = new Bounds(center, halfExtents * 2f);
            return PlayerLoop.LiveComponents().OfType<Collider>()
                .Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.Intersects(box))
                .ToArray();
        }
    }

    public class Light : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class AudioSource : Behaviour
    {
        private float volumeField = 1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Stand-in only: every clip this source was told to play, in order.</summary>
        public List<AudioClip> played = new List<AudioClip>();

        public float volume
        {
            get => volumeField;
            set => volumeField = Mathf.Clamp01(value);
        }

        public void Play()
        {
            isPlaying = true;
            played.Add(clip);
        }

        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip oneShot) => played.Add(oneShot);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => PlayerLoop.LoadScene(sceneName);
    }
}
