/*
 * Turns the wheel by rotationStep on a click or on the left/A keys, and by the opposite step on
 * right/D. It tweens this wheel and every wheel in otherWheels by the same angle over
 * rotationDuration. isRotating blocks new turns until this wheel's tween finishes. Each frame the
 * dumpster nearest the world origin becomes CurrentDumpster, which the recycler uses as the target
 * bin.
 */
using DG.Tweening;
using EduUtils.Events;
using UnityEngine;
using System.Linq;

namespace Games.cap8.cap8game2
{
    public class DumpstersWheel : MonoBehaviour
    {
        [SerializeField]
        private Transform[] otherWheels = null;
        [SerializeField]
        private float rotationStep = 90;
        [SerializeField]
        private float rotationDuration = .5f;
        [SerializeField]
        private Dumpster[] dumpsters = null;
        [SerializeField, ReadOnly]
        private bool isRotating = false;
        [SerializeField, ReadOnly]
        private Dumpster _currentDumpster = null;

        public Dumpster CurrentDumpster => _currentDumpster;

        private void Start()
        {
            gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnClick;
        }

        private void OnClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_CLICK)
            {
                if (!isRotating)
                {
                    RotateWheel(rotationStep);
                }
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
            {
                if (!isRotating)
                {
                    RotateWheel(-rotationStep);
                }
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
            {
                if (!isRotating)
                {
                    RotateWheel(rotationStep);
                }
            }
            // Updated every frame, so it also changes while a turn is animating.
            _currentDumpster = GetClosestDumpster();
        }

        private Dumpster GetClosestDumpster()
        {
            // Distance is measured from the world origin; OrderBy is stable, so on a tie the
            // earlier dumpster in the array wins, and an empty array makes First throw.
            return dumpsters
                .Select(dumpster => new { dumpster, distance = Vector3.Distance(Vector3.zero, dumpster.transform.position) })
                .OrderBy(x => x.distance)
                .First()
                .dumpster;
        }

        private void RotateWheel(float angle)
        {
            isRotating = true;
            // The target is the current z plus the step, for example 90 + 90 = 180; the callback
            // frees the lock only after the full duration.
            transform.DORotate(new Vector3(0, 0, transform.eulerAngles.z + angle), rotationDuration).OnComplete(() =>
            {
                isRotating = false;
            });
            foreach (var wheel in otherWheels)
            {
                // The other wheels follow with the same angle and duration but do not affect the
                // lock.
                wheel.DORotate(new Vector3(0, 0, wheel.eulerAngles.z + angle), rotationDuration);
            }
        }
    }
}
