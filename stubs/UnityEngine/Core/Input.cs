// Stand-in for UnityEngine.Input (the engine is not available here): nothing is pressed or touched
// unless the host or a test queues it; each queued frame of input is seen for one frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319, Mouse0 = 323, Mouse1 = 324
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Queue<KeyCode[]> s_keyFrames = new Queue<KeyCode[]>();
        private static readonly Queue<Touch[]> s_touchFrames = new Queue<Touch[]>();
        private static KeyCode[] s_keysDown = new KeyCode[0];
        private static Touch[] s_touches = new Touch[0];

        /// <summary>Not Unity's: the keys pressed in the next frame that is stepped (one queued frame each).</summary>
        public static void QueueKeys(params KeyCode[] keys) { s_keyFrames.Enqueue(keys); }

        /// <summary>Not Unity's: the touches seen in the next stepped frame (one queued frame each).</summary>
        public static void QueueTouches(params Touch[] touches) { s_touchFrames.Enqueue(touches); }

        /// <summary>Not Unity's: queues a one-finger swipe from one point to another over a few frames.</summary>
        public static void QueueSwipe(Vector2 from, Vector2 to, int frames = 4)
        {
            Vector2 last = from;
            QueueTouches(new Touch { position = from, phase = TouchPhase.Began, tapCount = 1 });
            for (int i = 1; i <= frames; ++i)
            {
                Vector2 p = Vector2.Lerp(from, to, (float)i / frames);
                QueueTouches(new Touch { position = p, deltaPosition = p - last, phase = i == frames ? TouchPhase.Ended : TouchPhase.Moved, tapCount = 1 });
                last = p;
            }
        }

        /// <summary>Not Unity's: queues a tap (touch down, then up) at a point.</summary>
        public static void QueueTap(Vector2 at)
        {
            QueueTouches(new Touch { position = at, phase = TouchPhase.Began, tapCount = 1 });
            QueueTouches(new Touch { position = at, phase = TouchPhase.Ended, tapCount = 1 });
        }

        internal static void BeginFrame()
        {
            s_keysDown = s_keyFrames.Count > 0 ? s_keyFrames.Dequeue() : new KeyCode[0];
            s_touches = s_touchFrames.Count > 0 ? s_touchFrames.Dequeue() : new Touch[0];
        }

        internal static void Reset()
        {
            s_keyFrames.Clear();
            s_touchFrames.Clear();
            s_keysDown = new KeyCode[0];
            s_touches = new Touch[0];
        }

        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
        public static bool GetKey(KeyCode key) { return s_keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch[] touches { get { return s_touches.ToArray(); } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported { get { return true; } }
        public static Vector3 acceleration { get; set; } = new Vector3(0f, -1f, 0f);
        public static Vector3 mousePosition { get { return s_touches.Length > 0 ? (Vector3)s_touches[0].position : Vector3.zero; } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_touches.Any(t => t.phase == TouchPhase.Began); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_touches.Any(t => t.phase == TouchPhase.Ended); }
        public static bool GetMouseButton(int button) { return button == 0 && s_touches.Length > 0; }
    }
}
