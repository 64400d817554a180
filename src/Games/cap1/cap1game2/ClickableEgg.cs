/*
 * Models one numbered egg that the player can pick, then send to a hen or see broken. A click
 * listener added in Start reports mouse-down on unbroken eggs through OnEggSelected, and the game
 * decides the outcome. The game then calls Select/Deselect, OnCorrect or OnBroken. InitEgg
 * restores the egg for a new round. State is 0 while the egg is still in play and 1 once it has
 * been sorted or broken, which the game reads to detect the end of a round.
 */
using System;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace Games.cap1.cap1game2
{
    public class ClickableEgg : MonoBehaviour
    {
        [SerializeField] private ObjectSequence sequence;

        [SerializeField] private ObjectSequenceNumberDisplay numberDisplay;

        [SerializeField] public GameObject border;

        public event UnityAction<ClickableEgg> OnEggSelected;

        private int _initialSortingOrder;

        private Vector3 _initialPosition;

        public bool IsSelected { get; private set; }

        public bool IsBroken { get; private set; }

        public int State { get; private set; }

        /// <summary>
        /// Resolved on every access from whichever child the sequence currently shows, so a sorting
        /// order set here applies only to that child.
        /// </summary>
        private SpriteRenderer EggRenderer => sequence.CurrentChild.GetComponent<SpriteRenderer>();


        public int Number
        {
            get => numberDisplay.currentNumber;
            private set => numberDisplay.setNumber(value);
        }

        private void Awake()
        {
            _initialPosition = transform.position;
            // Captured once so that InitEgg can restore the layering that SetSortingOrder changes
            // during a jump.
            _initialSortingOrder = EggRenderer.sortingOrder;
        }


        public void Start()
        {
            // The click listener is attached only in play mode.
            if (Application.isPlaying)
            {
                gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += OnEggClick;
            }
        }

        private void OnEggClick(ObjectSequence target, MouseEventType type)
        {
            // Broken eggs ignore clicks, so they can never be selected again.
            if (type != MouseEventType.MOUSE_DOWN || IsBroken)
            {
                return;
            }


            OnEggSelected?.Invoke(this);
        }


        public void OnBroken()
        {
            // Unity's integer Random.Range excludes the upper bound, so this picks child 1 or 2 as
            // one of two broken looks; child 0 is the whole egg.
            var brokenState = Random.Range(1, 3);
            sequence.setCurrentChildIndex(brokenState);
            Deselect();
            // Broken eggs count as finished alongside correctly sorted ones.
            State = 1;
            IsBroken = true;
        }


        public void Select()
        {
            IsSelected = true;
            border.SetActive(true);
        }


        public void Deselect()
        {
            IsSelected = false;
            border.SetActive(false);
        }

        public void OnCorrect()
        {
            State = 1;
            numberDisplay.gameObject.SetActive(false);
        }


        public void SetSortingOrder(int order)
        {
            EggRenderer.sortingOrder = order;
        }

        /// <summary>
        /// Ordering matters here: Number must be set before SetNumberPosition reads it, and
        /// Deselect hides the border left from a previous round.
        /// </summary>
        public void InitEgg(int number)
        {
            Number = number;
            SetNumberPosition();
            IsSelected = false;
            IsBroken = false;
            transform.position = _initialPosition;

            transform.localScale = Vector3.one;


            gameObject.SetActive(true);

            numberDisplay.gameObject.SetActive(true);

            EggRenderer.sortingOrder = _initialSortingOrder;

            State = 0;

            Deselect();
            sequence.setCurrentChildIndex(0);
        }

        private void SetNumberPosition()
        {
            // Numbers below 10 sit further left than larger ones: 7 gets x = -0.45, while 12 gets
            // x = -0.227.
            numberDisplay.transform.localPosition = Number < 10
                ? new Vector3(-0.45f, 0f, 0f)
                : new Vector3(-0.227f, 0f, 0f);
        }
    }
}
