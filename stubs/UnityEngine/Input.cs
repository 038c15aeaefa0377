// Stand-in for the engine's UnityEngine.Input: no keyboard or mouse; touches only where the host gives some.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount
        {
            get { return EngineHost.Touches.Count; }
        }

        public static Touch[] touches
        {
            get { return EngineHost.Touches.ToArray(); }
        }

        public static Touch GetTouch(int index)
        {
            return EngineHost.Touches[index];
        }

        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return false;
        }

        /// <summary>
        /// Gives 0 for every name, whereas Unity throws an ArgumentException for an axis that is
        /// not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return 0f;
        }
    }

    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        A = 97,
        D = 100,
        T = 116
    }
}
