/*
 * Shows a time on two number displays and reports each click together with the displayed time as
 * "HH:mm". SetTime flickers random values for about a second before settling on the given time.
 * Ready is false during that animation and becomes true only after the final values are shown and
 * the frame has ended.
 */
using System.Collections;
using EduUtils.Events;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap6.cap6game2
{
    public class DigitalClock : MonoBehaviour
    {
        [SerializeField] private ObjectSequenceNumberDisplay hourDisplay;
        [SerializeField] private ObjectSequenceNumberDisplay minuteDisplay;
        public event UnityAction<DigitalClock, string> OnCLockClicked;
        public bool Ready;
        
        private void Start()
        {
            gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnClick;
        }

        private void OnClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_CLICK)
            {
                // Built from the displays, so a click during the flicker reports the random value
                // shown at that moment.
                string currentTimeString = $"{hourDisplay.currentNumber:D2}:{minuteDisplay.currentNumber:D2}";
                OnCLockClicked?.Invoke(this, currentTimeString);
            }
        }

        public void SetTime(string time)
        {
            Ready = false;
            // Expects "hour:minute" with integer parts; int.Parse throws on anything else.
            string[] timeParts = time.Split(':');
            int hour = int.Parse(timeParts[0]);
            int minute = int.Parse(timeParts[1]);

            hourDisplay.setNumber(hour);
            minuteDisplay.setNumber(minute);  
            StartCoroutine(AnimateClock(hour, minute, 1f));             
        }

        private IEnumerator AnimateClock(int targetHour, int targetMinute, float duration)
        {
            float elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                int randomHour = UnityEngine.Random.Range(0, 24);
                int randomMinute = UnityEngine.Random.Range(0, 60);

                hourDisplay.setNumber(randomHour);
                minuteDisplay.setNumber(randomMinute);

                // elapsedTime advances a fixed 0.1 per step rather than by measured time, so a
                // duration of 1 gives ten steps.
                yield return new WaitForSeconds(0.1f);
                elapsedTime += 0.1f;
            }

            hourDisplay.setNumber(targetHour);
            minuteDisplay.setNumber(targetMinute);
            yield return new WaitForEndOfFrame();
            Ready = true;
        }
    }
}
