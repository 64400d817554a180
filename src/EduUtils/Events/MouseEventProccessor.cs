/*
 * Authors' library: holds the hover switch of the mouse events. The shared Instance (made on first
 * use) turns hover events on for every object; a processor added to an object turns them on for
 * that object only.
 */
using UnityEngine;

namespace EduUtils.Events
{
    public class MouseEventProccessor : MonoBehaviour
    {
        private static MouseEventProccessor _instance;

        /// <summary>
        /// Send ENTER, OVER and EXIT as well as presses and clicks.
        /// </summary>
        public bool captureMouseMouveEvents;

        public static MouseEventProccessor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("MouseEventProccessor").AddComponent<MouseEventProccessor>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Whether the shared processor exists and captures hover events.
        /// </summary>
        internal static bool SharedCapturesMoves => _instance != null && _instance.captureMouseMouveEvents;
    }
}
