/*
 * Authors' library: shows exactly one of its direct children (sibling order) and hides the others.
 * The serialized index is the start index and travels with Instantiate. Every public member
 * initialises on first use, so the sequence works right after Instantiate, while inactive, and in
 * subclasses that declare their own Awake.
 */
using System;
using UnityEngine;

namespace EduUtils.Visual
{
    public class ObjectSequence : MonoBehaviour
    {
        [SerializeField] private uint currentChildIndex;

        [NonSerialized] private GameObject[] _children;
        [NonSerialized] private bool _initialized;

        /// <summary>
        /// The direct children, active or not, in sibling order.
        /// </summary>
        public GameObject[] children
        {
            get
            {
                Initialize();
                return _children;
            }
        }

        public uint CurrentChildIndex
        {
            get
            {
                Initialize();
                return currentChildIndex;
            }
            set => setCurrentChildIndex((int)value);
        }

        /// <summary>
        /// The child shown, or null when the index is outside the children.
        /// </summary>
        public GameObject CurrentChild
        {
            get
            {
                Initialize();
                return currentChildIndex < _children.Length ? _children[currentChildIndex] : null;
            }
        }

        /// <summary>
        /// Shows child index and hides the others; an index outside the children hides them all.
        /// </summary>
        public void setCurrentChildIndex(int index)
        {
            Initialize();
            Show(index);
        }

        public void setRandomCurrentChildIndex()
        {
            Initialize();
            Show(UnityEngine.Random.Range(0, _children.Length));
        }

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (_children == null || _children.Length != transform.childCount)
            {
                _children = new GameObject[transform.childCount];
                for (int i = 0; i < _children.Length; i++)
                {
                    _children[i] = transform.GetChild(i).gameObject;
                }
            }
            if (!_initialized)
            {
                _initialized = true;
                Show((int)currentChildIndex);
            }
        }

        private void Show(int index)
        {
            currentChildIndex = unchecked((uint)index);
            for (int i = 0; i < _children.Length; i++)
            {
                _children[i].SetActive(i == index);
            }
        }
    }
}
