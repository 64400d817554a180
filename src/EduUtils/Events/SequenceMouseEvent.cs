/*
 * Authors' library: mouse events of a collider, reported with the ObjectSequence on its object.
 */
using EduUtils.Visual;

namespace EduUtils.Events
{
    public class SequenceMouseEvent : GenericMouseEvent<ObjectSequence>
    {
        protected override ObjectSequence Target => GetComponent<ObjectSequence>();
    }
}
