// Stand-in for Unity's screen, display, input and quality settings: one 1920x1080 display, a window that
// holds the size/mode the game sets, idle input (no device; a host or test may press keys and move the
// mouse through Input.SetKey / SetMouseButton / mousePosition), QualitySettings that hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width, height;
        public int refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public struct DisplayInfo
    {
        public ulong handle;
        public int width, height;
        public string name;
        public Rect workArea;
    }

    public class Display
    {
        public int systemWidth => Screen.DisplayWidth;
        public int systemHeight => Screen.DisplayHeight;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
        public bool active => true;
        /// <summary>
        /// Does nothing here, while in Unity it turns on an extra connected display.
        /// </summary>
        public void Activate() { }
        public static Display main { get; } = new Display();
        public static Display[] displays { get; } = { main };
    }

    public static class Screen
    {
        internal const int DisplayWidth = 1920, DisplayHeight = 1080;
        public static int width { get; private set; } = DisplayWidth;
        public static int height { get; private set; } = DisplayHeight;
        /// <summary>
        /// Fixed value, unlike Unity, which reports the device's own DPI.
        /// </summary>
        public static float dpi => 96f;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static int sleepTimeout { get; set; } = -2;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        /// <summary>
        /// Gives the window size set through SetResolution at a fixed 60 Hz, while Unity in
        /// windowed mode gives the desktop's resolution.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static Vector2Int mainWindowPosition { get; private set; }

        public static void SetResolution(int w, int h, bool fullscreen) => SetResolution(w, h, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        /// <summary>
        /// refreshRate is ignored, unlike Unity, which asks the display for it.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode, int refreshRate) => SetResolution(w, h, mode);

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(new DisplayInfo { handle = 1, width = DisplayWidth, height = DisplayHeight, name = "Display 1", workArea = new Rect(0, 0, DisplayWidth, DisplayHeight) });
        }
        public static DisplayInfo mainWindowDisplayInfo { get { var l = new List<DisplayInfo>(); GetDisplayLayout(l); return l[0]; } }

        public static AsyncOperation MoveMainWindowTo(in DisplayInfo display, Vector2Int position)
        {
            mainWindowPosition = position;
            var op = new AsyncOperation();
            // Returned already complete, and the display argument is ignored, while in Unity the
            // window move finishes asynchronously.
            op.Complete();
            return op;
        }

        static Screen() => Runtime.OnReset += () => { width = DisplayWidth; height = DisplayHeight; fullScreenMode = FullScreenMode.FullScreenWindow; orientation = ScreenOrientation.LandscapeLeft; };
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    /// <summary>
    /// Idle input: nothing is pressed unless the host says so. SetKey / SetMouseButton record a press or release;
    /// GetKeyDown / GetKeyUp are true during the frame (Runtime.FrameCount) in which the state changed.
    /// </summary>
    public static class Input
    {
        static readonly Dictionary<KeyCode, (bool down, int frame)> keys = new Dictionary<KeyCode, (bool, int)>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static string inputString { get; set; } = "";

        public static void SetKey(KeyCode key, bool down)
        {
            if (GetKey(key) != down) keys[key] = (down, Runtime.FrameCount + 1);
        }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        /// <summary>A key pressed for the next frame, released after it (the host's `key`).</summary>
        public static string Press(KeyCode key)
        {
            SetKey(key, true);
            int frame = Runtime.FrameCount + 1;
            void Release() { if (Runtime.FrameCount < frame) return; Runtime.OnFrame -= Release; SetKey(key, false); }
            Runtime.OnFrame += Release;
            return "ok";
        }

        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out var s) && s.down;
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var s) && s.down && s.frame == Runtime.FrameCount;
        public static bool GetKeyUp(KeyCode key) => keys.TryGetValue(key, out var s) && !s.down && s.frame == Runtime.FrameCount;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool anyKey { get { foreach (var s in keys.Values) if (s.down) return true; return false; } }
        public static bool anyKeyDown { get { foreach (var s in keys.Values) if (s.down && s.frame == Runtime.FrameCount) return true; return false; } }
        /// <summary>
        /// Every axis reads 0 and no name is checked, unlike Unity, which reads the Input Manager's
        /// axes and throws ArgumentException for a name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;

        static Input() => Runtime.OnReset += () => { keys.Clear(); mousePosition = Vector3.zero; };
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static string[] names { get; } = { "Low", "Medium", "High" };
        static int level = 2;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = Mathf.Clamp(index, 0, names.Length - 1);
        /// <summary>
        /// applyExpensiveChanges is ignored.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
    }
}
