/*
 * Exposes a dumpster's position and its sequence's child index, which the recycler compares with
 * the waste's index. Each frame it cancels the root's z rotation so it stays upright as the wheel
 * turns.
 */
using UnityEngine;
using EduUtils.Visual;

namespace Games.cap8.cap8game2
{
    public class Dumpster : MonoBehaviour
    {
        [SerializeField]
        private ObjectSequence sequence = null;

        public float X => transform.localPosition.x;
        public int CurrentIndex => (int)sequence.CurrentChildIndex;
        public Vector3 Position => transform.position;

        private void Update()
        {
            var parentEulerAngles = transform.root.eulerAngles;
            var childEulerAngles = transform.localEulerAngles;
            childEulerAngles.z = -parentEulerAngles.z;
            transform.localEulerAngles = childEulerAngles;
        }
    }
}
