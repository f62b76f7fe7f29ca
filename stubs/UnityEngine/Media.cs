// Stand-in for the Unity engine: the application and its data folder, the screen, input, time, textures and sprites,
// sound (nothing is heard), GUI (nothing is drawn), screenshots (blank PNGs) and the debug log (standard output).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        private static readonly List<string> s_screenshots = new List<string>();
        private static string s_dataPath;

        /// <summary>By default the Assets folder beside the running program; the host and the tests may set it.</summary>
        public static string dataPath
        {
            // Unlike Unity, where dataPath is read-only, a set value wins here over the default.
            get { return s_dataPath ?? Path.Combine(AppContext.BaseDirectory, "Assets"); }
            set { s_dataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        /// <summary>Written at the end of the frame: a blank PNG of the screen's size.</summary>
        public static void CaptureScreenshot(string filename)
        {
            s_screenshots.Add(filename);
        }

        internal static void EndOfFrame()
        {
            foreach (var filename in s_screenshots)
            {
                File.WriteAllBytes(filename, BlankPng(Screen.width, Screen.height));
            }

            s_screenshots.Clear();
        }

        private static byte[] BlankPng(int width, int height)
        {
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; // bit depth
            header[9] = 2; // RGB
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                zlib.Write(new byte[(1 + 3 * width) * height]);
            }

            var png = new MemoryStream();
            png.Write(Texture2D.s_pngSignature);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var crc = 0xFFFFFFFFu;
            foreach (var value in typeAndData)
            {
                crc ^= value;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }

            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(typeAndData);
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;

        /// <summary>
        /// The fullscreen argument is ignored and the size changes at once, unlike Unity, which
        /// applies a new resolution when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return Engine.FrameTime; }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public enum KeyCode
    {
        None,
        Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    /// <summary>What the host holds and presses; Hold, PressButton and ReleaseKey are the host's side, not Unity's.</summary>
    public static class Input
    {
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        private static readonly HashSet<string> s_buttonsDown = new HashSet<string>();
        private static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();

        public static float GetAxis(string axisName)
        {
            // The held value comes back at once, unlike Unity, which eases the axis toward it by
            // its sensitivity and gravity, and an axis that was never held gives 0 where Unity
            // throws for an axis that is not set up.
            return s_axes.TryGetValue(axisName, out var value) ? value : 0;
        }

        public static bool GetButtonDown(string buttonName)
        {
            return s_buttonsDown.Contains(buttonName);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_keysUp.Contains(key);
        }

        public static void Hold(string axisName, float value)
        {
            s_axes[axisName] = value;
        }

        /// <summary>The button is down in the next frame.</summary>
        public static void PressButton(string buttonName)
        {
            s_buttonsDown.Add(buttonName);
        }

        /// <summary>The key goes up in the next frame.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            s_keysUp.Add(key);
        }

        internal static void EndOfFrame()
        {
            s_buttonsDown.Clear();
            s_keysUp.Clear();
        }

        internal static void Reset()
        {
            s_axes.Clear();
            EndOfFrame();
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            // The first camera component of any object is returned, enabled or not, unlike Unity,
            // which returns the first enabled camera tagged MainCamera.
            get { return Engine.Components().OfType<Camera>().FirstOrDefault(); }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public enum FilterMode
    {
        Point
    }

    /// <summary>Keeps no pixels: LoadImage takes the size from a PNG's header.</summary>
    public class Texture2D : Texture
    {
        internal static readonly byte[] s_pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format, mipmap and linear arguments are ignored, since no pixels are kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height)
        {
        }

        public bool LoadImage(byte[] data)
        {
            // JPG data returns false here, though Unity decodes JPG as well as PNG.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(s_pngSignature))
            {
                return false;
            }

            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingOrder { get; set; }
    }

    public static class Resources
    {
        /// <summary>Every PNG in dataPath/Resources/path, as a sprite named after its file.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            // Only PNG files in this one folder are read, and only as sprites with a centred pivot
            // and 100 pixels per unit, unlike Unity, which searches every Resources folder, loads
            // any asset type and uses each asset's import settings; a T other than Sprite gives an
            // empty array.
            var folder = Path.Combine(Application.dataPath, "Resources", path);
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png") : new string[0];
            return files.Select(file =>
            {
                var texture = new Texture2D(0, 0);
                texture.LoadImage(File.ReadAllBytes(file));
                var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
                sprite.name = Path.GetFileNameWithoutExtension(file);
                return sprite;
            }).OfType<T>().ToArray();
        }
    }

    public static class GUI
    {
        public static Color backgroundColor { get; set; }

        public static void Box(Rect position, GUIContent content)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    /// <summary>Reads a file:// URL at once.</summary>
    public class WWW
    {
        private readonly string m_path;

        public WWW(string url)
        {
            m_path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
        }

        public bool isDone
        {
            get { return true; }
        }

        /// <summary>A clip named after the file, or null where it is not a WAV file that can be read.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            try
            {
                var data = File.ReadAllBytes(m_path);
                // Only the RIFF and WAVE markers are checked and no samples are kept; formats
                // Unity also decodes, such as Ogg Vorbis, give null here.
                var isWave = data.Length >= 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE";
                return isWave ? new AudioClip { name = Path.GetFileNameWithoutExtension(m_path) } : null;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop, unlike Unity, where it turns false once a clip that
            // does not loop has played to its end.
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
