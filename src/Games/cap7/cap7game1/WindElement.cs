/*
 * A clickable wind turbine that shows a number and reports that number on mouse down. Proccess
 * spins the propeller and fills the bar from its current value to 100 over speed seconds, which
 * raises OnEnergyGiven. It then drains the bar to 0 over another speed seconds, which raises
 * OnEnergyFinished.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Visual;

namespace Games.cap7.cap7game1
{
    public class WindElement : MonoBehaviour
    {
        [SerializeField] private float speed = 5f;
        [SerializeField] private Transform propellerTransform;
        [SerializeField] private ScalingBar scalingBar;
        [SerializeField] private ObjectSequenceNumberDisplay numberDisplay;

        public event UnityAction<WindElement, int> OnWindElementClicked;
        public event UnityAction OnEnergyGiven;
        public event UnityAction OnEnergyFinished;

        private void Start()
        {
            // A new MouseEventSystem is added each time Start runs, not looked up.
            gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnClick;

            scalingBar.precentage = 0;
        }

        public void SetCurrentNumber(int number)
        {
            numberDisplay.setNumber(number);
        }

        private void OnClick(GameObject target, EduUtils.Events.MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_DOWN)
                OnWindElementClicked?.Invoke(this, numberDisplay.currentNumber);
        }

        public void Proccess()
        {
            Vector3 target = new Vector3(0, 0, -360);
            // Turns the propeller -360 degrees each second, five times, for five seconds in all,
            // whatever speed is set to.
            propellerTransform.DOLocalRotate(target, 1, RotateMode.FastBeyond360).SetLoops(5, LoopType.Incremental).SetEase(Ease.Linear);

            DOTween.To(() => scalingBar.precentage, x => scalingBar.precentage = x, 100, speed)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    OnEnergyGiven?.Invoke();
                });

            // The drain waits speed seconds so it starts as the fill ends. With the default of 5,
            // energy is given at 5 s and finished at 10 s.
            DOTween.To(() => scalingBar.precentage, x => scalingBar.precentage = x, 0, speed).SetDelay(speed)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    OnEnergyFinished?.Invoke();
                });
        }
    }
}
