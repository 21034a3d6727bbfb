// Stand-ins for the engine's services and renderers: Screen, Application, Debug, Camera,
// SpriteRenderer, Sprite, LineRenderer, Material, Gradient, CanvasRenderer. Nothing is drawn;
// they hold what the game sets so the host and tests can read it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Screen
    {
        public static int sleepTimeout;
        /// <summary>
        /// Fixed, writable numbers here, whereas Unity's Screen.width and height are read-only and
        /// report the current display or window size.
        /// </summary>
        public static int width = 1080, height = 1920;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Application
    {
        static string dataPath;

        // The folder always exists; the host and tests set it.
        public static string persistentDataPath
        {
            get => dataPath ?? (persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData"));
            set => dataPath = Directory.CreateDirectory(value).FullName;
        }

        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    // Orthographic only.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 at = transform.position;
            return new Vector3(at.x + (position.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect,
                               at.y + (position.y / Screen.height - 0.5f) * 2 * orthographicSize, at.z + position.z);
        }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
    }

    [Serializable]
    public class Gradient { }

    public class LineRenderer : Behaviour
    {
        public Color startColor = Color.white, endColor = Color.white;
        public float widthMultiplier = 1;
        readonly Vector3[] positions = new Vector3[2];
        readonly Material ownMaterial = new Material();

        public Material material => ownMaterial;
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class CanvasRenderer
    {
        Color color = Color.white;
        public Color GetColor() => color;
        public void SetColor(Color value) => color = value;
    }
}
