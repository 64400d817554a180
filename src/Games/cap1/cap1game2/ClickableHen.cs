/*
 * Drives one hen that the player clicks to receive an egg of its NumberType, even or odd. A
 * MouseEventSystem added in Start raises OnHenSelected on mouse-down. An idle coroutine
 * periodically raises OnChickenNoise and flaps between sequence children 0 and 1. OnBad interrupts
 * that loop to show child 2 for 1.5 seconds, then ResetHen returns to child 0 and starts a fresh
 * loop. henCoroutine holds the running loop, so it can be stopped before a new one begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EduUtils.Events;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace Games.cap1.cap1game2
{
    public class ClickableHen : MonoBehaviour
    {
        [SerializeField] private ObjectSequence henSequence;

        [SerializeField] private Transform jumpTransform;

        public NumberType numberType;

        public event UnityAction OnChickenNoise;

        public event UnityAction<NumberType, ClickableHen> OnHenSelected;

        /// <summary>
        /// Kept so that OnBad and RestartHenAnimation can stop the current loop instead of stacking
        /// a second one.
        /// </summary>
        private Coroutine henCoroutine;


        public Vector3 JumpPosition => jumpTransform.position;


        private void Start()
        {
            gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnHenClick;

            henCoroutine = StartCoroutine(HenAnimation());
        }


        private void OnHenClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_DOWN)
            {
                OnHenSelected?.Invoke(numberType, this);
            }
        }

        public void OnBad()
        {
            // Cancels a ResetHen still pending from an earlier bad answer, so repeated mistakes
            // restart the 1.5 second timer rather than resetting early.
            CancelInvoke();
            if (henCoroutine != null)
            {
                StopCoroutine(henCoroutine);
            }

            henSequence.setCurrentChildIndex(2);

            Invoke(nameof(ResetHen), 1.5f);
        }

        private void ResetHen()
        {
            henSequence.setCurrentChildIndex(0);

            RestartHenAnimation();
        }

        private void RestartHenAnimation()
        {
            if (henCoroutine != null)
            {
                StopCoroutine(henCoroutine);
            }

            henCoroutine = StartCoroutine(HenAnimation());
        }


        private IEnumerator HenAnimation()
        {
            // The random delay is drawn once per coroutine start and reused on every loop, so each
            // hen keeps a fixed rhythm until the loop is restarted.
            var waitRandom = new WaitForSeconds(Random.Range(5f, 15f));
            var waitShort = new WaitForSeconds(0.25f);
            while (true)
            {
                yield return waitRandom;
                OnChickenNoise?.Invoke();
                henSequence.setCurrentChildIndex(0);
                // Five flaps of 0.25 seconds out and 0.25 seconds back take 2.5 seconds in all
                // before the next long wait.
                for (var i = 0; i < 5; i++)
                {
                    yield return waitShort;
                    henSequence.setCurrentChildIndex(1);
                    yield return waitShort;
                    henSequence.setCurrentChildIndex(0);
                }
            }
        }


        public enum NumberType
        {
            EVEN,
            ODD,
        }
    }
}
