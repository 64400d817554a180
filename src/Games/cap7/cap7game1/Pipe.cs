/*
 * A grid pipe that rotates a quarter turn clockwise on mouse down while CanRotate is set, and
 * raises OnClick first. SetCurrentPipeIndex picks which shape child is shown and takes that
 * child's colliders, which serve as the pipe's two ends, indices 0 and 1. SetState switches the
 * chosen shape's own child sequence, so it needs SetCurrentPipeIndex to have run.
 */
using UnityEngine;
using UnityEngine.Events;
using EduUtils;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Visual;

namespace Games.cap7.cap7game1
{
    public class Pipe : MonoBehaviour
    {
        /// <summary>
        /// The end index through which flow enters this pipe. -1 means no input is known, and the
        /// output lookup then yields null.
        /// </summary>
        public int inputIndex = -1;
        [SerializeField] private Transform pipeTransform;
        [SerializeField] private BoxCollider2D[] colliders;
        public bool CanRotate = true;
        public GridPoint position;
        [SerializeField] private ObjectSequence pipeSequence;
        /// <summary>
        /// Stays unset until SetCurrentPipeIndex runs, and SetState depends on it.
        /// </summary>
        private ObjectSequence pipeChildSequence;

        public int PipeIndex { get => (int)PipeSequence.CurrentChildIndex; }

        public BoxCollider2D[] Colliders => colliders;
        public ObjectSequence PipeSequence => pipeSequence;

        public event UnityAction OnClick;

        private void Start()
        {
            gameObject.GetOrAddComponent<MouseEventSystem>().MouseEvent += OnPipeClick;
        }

        public void SetCurrentPipeIndex(int index)
        {
            PipeSequence.setCurrentChildIndex(index);
            pipeChildSequence = PipeSequence.CurrentChild.GetComponent<ObjectSequence>();
            // Replaces the inspector colliders with those of the selected shape. Callers read
            // entries 0 and 1.
            colliders = pipeChildSequence.GetComponentsInChildren<BoxCollider2D>();
        }

        private void OnPipeClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_DOWN)
            {
                if (CanRotate)
                {
                    OnClick?.Invoke();
                    Rotate();
                }
            }
        }

        public void SetState(int state)
        {
            pipeChildSequence.setCurrentChildIndex(state);
        }

        public void Rotate()
        {
            // Each call adds -90 degrees on z, so four clicks bring the pipe back to where it
            // started.
            transform.Rotate(0, 0, -90);
        }

        public void SetRandomRotation()
        {
            // Random.Range with ints excludes the upper bound, so this adds 0, 90, 180 or 270
            // degrees to the current rotation.
            transform.Rotate(0, 0, Random.Range(0, 4) * 90);
        }
    }
}
