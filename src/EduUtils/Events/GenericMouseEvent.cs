/*
 * Authors' library: turns the engine's mouse messages for this object's collider into MouseEvent
 * calls. A press gives MOUSE_DOWN, a press and release on this object gives MOUSE_CLICK. ENTER,
 * OVER (each frame while over) and EXIT are sent only while hover capture is on, on the shared
 * MouseEventProccessor or on one on this object.
 */
using UnityEngine;

namespace EduUtils.Events
{
    public enum MouseEventType
    {
        MOUSE_DOWN,
        MOUSE_CLICK,
        ENTER,
        OVER,
        EXIT
    }

    public abstract class GenericMouseEvent<T> : MonoBehaviour
    {
        public delegate void MouseDelegate(T target, MouseEventType type);

        public event MouseDelegate MouseEvent;

        /// <summary>
        /// What the events report as their target.
        /// </summary>
        protected abstract T Target { get; }

        private void OnMouseDown()
        {
            Raise(MouseEventType.MOUSE_DOWN);
        }

        private void OnMouseUpAsButton()
        {
            Raise(MouseEventType.MOUSE_CLICK);
        }

        private void OnMouseEnter()
        {
            RaiseHover(MouseEventType.ENTER);
        }

        private void OnMouseOver()
        {
            RaiseHover(MouseEventType.OVER);
        }

        private void OnMouseExit()
        {
            RaiseHover(MouseEventType.EXIT);
        }

        private void RaiseHover(MouseEventType type)
        {
            MouseEventProccessor own = GetComponent<MouseEventProccessor>();
            if (MouseEventProccessor.SharedCapturesMoves || (own != null && own.captureMouseMouveEvents))
            {
                Raise(type);
            }
        }

        private void Raise(MouseEventType type)
        {
            MouseEvent?.Invoke(Target, type);
        }
    }
}
