/*
 * Authors' library: mouse events of a GameObject's collider, reported with the GameObject.
 */
using UnityEngine;

namespace EduUtils.Events
{
    public class MouseEventSystem : GenericMouseEvent<GameObject>
    {
        protected override GameObject Target => gameObject;
    }
}
