/*
 * Authors' library: reports the trigger hits of this object's 2D collider.
 */
using UnityEngine;

namespace EduUtils.Events
{
    public class ColliderEventSystem : MonoBehaviour
    {
        public delegate void TriggerDelegate(ColliderEventSystem target, Collider2D other);

        public event TriggerDelegate TriggerEntered;

        private void OnTriggerEnter2D(Collider2D other)
        {
            TriggerEntered?.Invoke(this, other);
        }
    }
}
