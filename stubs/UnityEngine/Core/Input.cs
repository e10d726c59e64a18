// Stand-in for Unity's UnityEngine.Input (mouse, keys and touches fed by the host), Touch, TouchPhase,
// KeyCode, Camera (a top-down view ViewWidth units of the battlefield wide, centred where the camera
// looks at the ground, so it follows the camera's position), Screen and SleepTimeout.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public sealed class Input
    {
        private static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        private static readonly Queue<(int button, bool down, Vector3 position)> mouseEvents = new Queue<(int, bool, Vector3)>();
        private static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        private static readonly Queue<(KeyCode key, bool down)> keyEvents = new Queue<(KeyCode, bool)>();
        private static Vector3 mousePos;
        private static Touch[] touchArray = new Touch[0];

        public static Vector3 mousePosition
        {
            get { return mousePos; }
        }

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < 3 && mouseHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < 3 && mouseDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < 3 && mouseUp[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return keysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return keysUp.Contains(key);
        }

        public static int touchCount
        {
            get { return touchArray.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touchArray[index];
        }

        public static Touch[] touches
        {
            get { return (Touch[])touchArray.Clone(); }
        }

        // ---- Host feed ----

        /// <summary>Queues a press or release of mouse button 0 at a screen point. Each frame applies
        /// one queued change, so a press then a release read as Down in one frame and Up in the next.</summary>
        public static void SetMouse(bool down, Vector3 position)
        {
            SetMouse(0, down, position);
        }

        public static void SetMouse(int button, bool down, Vector3 position)
        {
            mouseEvents.Enqueue((button, down, position));
        }

        /// <summary>Moves the pointer without a button change.</summary>
        public static void MoveMouse(Vector3 position)
        {
            mousePos = position;
        }

        /// <summary>A key press: down in the next frame, up in the frame after.</summary>
        public static void PressKey(KeyCode key)
        {
            keyEvents.Enqueue((key, true));
            keyEvents.Enqueue((key, false));
        }

        public static void SetKey(KeyCode key, bool down)
        {
            keyEvents.Enqueue((key, down));
        }

        /// <summary>The touches read from now on (until set again).</summary>
        public static void SetTouches(params Touch[] current)
        {
            touchArray = current ?? new Touch[0];
        }

        internal static void BeginFrame()
        {
            for (int i = 0; i < 3; i++)
            {
                mouseDown[i] = mouseUp[i] = false;
            }
            keysDown.Clear();
            keysUp.Clear();
            if (mouseEvents.Count > 0)
            {
                var e = mouseEvents.Dequeue();
                mousePos = e.position;
                if (e.button >= 0 && e.button < 3 && mouseHeld[e.button] != e.down)
                {
                    mouseHeld[e.button] = e.down;
                    (e.down ? mouseDown : mouseUp)[e.button] = true;
                }
            }
            if (keyEvents.Count > 0)
            {
                var k = keyEvents.Dequeue();
                if (k.down && keysHeld.Add(k.key))
                {
                    keysDown.Add(k.key);
                }
                else if (!k.down && keysHeld.Remove(k.key))
                {
                    keysUp.Add(k.key);
                }
            }
        }

        internal static void Reset()
        {
            for (int i = 0; i < 3; i++)
            {
                mouseHeld[i] = mouseDown[i] = mouseUp[i] = false;
            }
            mouseEvents.Clear();
            keysHeld.Clear();
            keysDown.Clear();
            keysUp.Clear();
            keyEvents.Clear();
            mousePos = Vector3.zero;
            touchArray = new Touch[0];
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>Height the screen's rays start from, above the battlefield.</summary>
        public const float ViewHeight = 100f;

        /// <summary>Width of the battlefield the screen shows; its height follows the screen's shape.</summary>
        public const float ViewWidth = 120f;

        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; } = true;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.objects)
                {
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy)
                    {
                        Camera cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled)
                        {
                            return cam;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>The battlefield point at the screen's centre: where the camera's view meets the
        /// ground, or the point below the camera when it does not look down.</summary>
        private Vector3 ViewCenter()
        {
            Vector3 position = transform.position;
            Vector3 forward = transform.forward;
            if (forward.y < 0f)
            {
                position -= forward * (position.y / forward.y);
            }
            return new Vector3(position.x, 0f, position.z);
        }

        /// <summary>A ray from ViewHeight straight down onto the battlefield point shown at that screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 point = ScreenToWorldPoint(position);
            return new Ray(new Vector3(point.x, ViewHeight, point.z), Vector3.down);
        }

        /// <summary>Battlefield point (x, y, z) to screen point (x, y in pixels, distance from ViewHeight).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 center = ViewCenter();
            float scale = Screen.width / ViewWidth;
            return new Vector3(Screen.width / 2f + (position.x - center.x) * scale, Screen.height / 2f + (position.z - center.z) * scale,
                ViewHeight - position.y);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 center = ViewCenter();
            float scale = Screen.width / ViewWidth;
            return new Vector3(center.x + (position.x - Screen.width / 2f) / scale, ViewHeight - position.z,
                center.z + (position.y - Screen.height / 2f) / scale);
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static float dpi { get; set; } = 320f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
