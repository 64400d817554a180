/*
 * A clickable answer fish. InitFish shows one fish picture with a number and moves it up into
 * place from y -7 after a random delay of up to one second. Clicking the shown picture raises
 * FishClick with that number.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap2.cap2game2
{
    public class IceFish : MonoBehaviour
    {
        [SerializeField] private ObjectSequence fishSequence;

        [SerializeField] private ObjectSequenceNumberDisplay fishNumberDisplay;

        private float _initY;
        
        public event UnityAction<int, IceFish> FishClick; 
        
        
        private void Awake()
        {
            // The resting height is captured once; each InitFish tweens the fish back up to it.
            _initY = transform.position.y;
        }

        public void InitFish(int fishIndex , int fishNumber)
        {
            // Negative values throw before anything changes.
            if (fishIndex < 0 || fishNumber < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(fishIndex));
            }

            fishSequence.setCurrentChildIndex(fishIndex);
            // Removed before adding, so a picture reused by a later InitFish does not get the
            // handler twice.
            fishSequence.CurrentChild.GetOrAddComponent<MouseEventSystem>().MouseEvent -= OnFishClick;
            fishSequence.CurrentChild.GetOrAddComponent<MouseEventSystem>().MouseEvent += OnFishClick;
            fishNumberDisplay.setNumber(fishNumber);
            UpdateFishNumberPosition();
            transform.DOMoveY(_initY, .5f, false).SetDelay(Random.value).SetEase(Ease.OutBack).From(-7, true);

        }


        private void OnFishClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_CLICK)
            {
                FishClick?.Invoke(fishNumberDisplay.currentNumber, this);
            }
        }

        public void OnBad()
        {
            transform.DOShakeRotation(.5f, 10, 10);
        }
        
        private void UpdateFishNumberPosition()
        {
            // Two-digit numbers are shifted right by 0.17, e.g. 7 stays at zero while 34 moves.
            fishNumberDisplay.transform.localPosition = fishNumberDisplay.currentNumber < 10 ? Vector3.zero : new Vector3(0.17f, 0, 0);
        }
    }
}
