/*
 * Picks a random clock time from a fixed set of half-hour times, turns the hour and minute hands
 * to it over rotationDuration, and produces five decoy time strings. Initialize must run once
 * before SetClock, because it builds the list and the shared Randomizer. SetClock picks a group
 * through that Randomizer and then one time within the group, and ToString formats the chosen
 * time.
 */
using UnityEngine;
using EduUtils.GameUtil;
using System.Collections.Generic;

namespace Games.cap6.cap6game2
{
    public class ClockController : MonoBehaviour
    {
        /// <summary>
        /// Each entry groups four times for one hour: :00 and :30 in its morning and afternoon
        /// form.
        /// </summary>
        [SerializeField] private List<AmPmHour[]> _hoursList = new();
        [SerializeField] private Transform minuteHand;
        [SerializeField] private Transform hourHand;
        [SerializeField] private AmPmHour[] _currentHour;
        /// <summary>
        /// Kept across rounds; its last block is added to the decoy randomizer's rule in
        /// GetOtherRandomAmPmHourFromList.
        /// </summary>
        private Randomizer _randomHour;
        private int _currentHourIndex;
        [SerializeField] private string[] _otherHoursStrings;
        public float rotationDuration = 1f;
    
        /// <summary>
        /// Valid only after SetClock has filled _currentHour.
        /// </summary>
        public AmPmHour CurrentHour => _currentHour[_currentHourIndex];
    
        public string[] OtherHoursStrings => _otherHoursStrings;

        public event UnityEngine.Events.UnityAction OnRotateComplete;

        private Coroutine rotateCoroutine;

        /// <summary>
        /// GenerateAMPMHours appends, so a second call would duplicate every group in the list.
        /// </summary>
        public void Initialize()
        {
            GenerateAMPMHours();
            _randomHour = new Randomizer(_hoursList);
        }

        /// <summary>
        /// Set Clock to random hour
        /// </summary>
        public void SetClock()
        {
            _currentHour = GetRandomAmPmHourFromList();
            // An index into the four-element group, drawn with a new Randomizer each time.
            _currentHourIndex = SelectRandomAMPMHour();
            RotateClockHands(); 
            // Decoys are built after the answer so the block taken from _randomHour reflects this
            // round's pick.
            _otherHoursStrings = GetOtherRandomAmPmHourFromList(5);
        }

        /// <summary>
        /// Get Current time in sting 
        /// </summary>
        public override string ToString()
        {
            return $"{CurrentHour.hour:D2}:{CurrentHour.minutes:D2}";
        }

        /// <summary>
        /// Generate the possible hours for the clock.
        /// </summary>
        private void GenerateAMPMHours()
        {
            // i runs from 1 to 11, giving 11 groups with hours 1–11 and 13–23; 12, 0 and 24 never
            // occur.
            for (int i = 1; i < 12 ; i++)
            {
                _hoursList.Add(new[]
                {
                    new AmPmHour { hour = i, minutes = 0, }, //AM
                    new AmPmHour { hour = i, minutes = 30, },//AM
                    new AmPmHour { hour = i + 12, minutes = 0 },//PM
                    new AmPmHour { hour = i + 12, minutes = 30 },//PM
                });
            }
        }

        private int SelectRandomAMPMHour()
        {
            return new Randomizer(_currentHour).getRandom();
        }

        private void RotateClockHands()
        {
            // Stopping the running rotation keeps two coroutines from writing the hands at once.
            if (rotateCoroutine != null)
            {
                StopCoroutine(rotateCoroutine);
            }
            rotateCoroutine = StartCoroutine(SmoothRotate());
        }

        private System.Collections.IEnumerator SmoothRotate()
        {
            Quaternion currentHourRotation = hourHand.rotation;
            Quaternion currentMinuteRotation = minuteHand.rotation;

            int hourOfDay = _currentHour[_currentHourIndex].hour;
            int minute = _currentHour[_currentHourIndex].minutes;

            // Calculate the target rotation for the hour hand
            float hourAngle = (hourOfDay % 12) * 30f + (minute / 60f) * 30f;
            Quaternion targetHourRotation = Quaternion.Euler(0, 0, -hourAngle);

            float minuteAngle = minute * 6f;
            Quaternion targetMinuteRotation = Quaternion.Euler(0, 0, -minuteAngle);

            float elapsedTime = 0f;
            while (elapsedTime < rotationDuration)
            {
                elapsedTime += Time.deltaTime;
                // Each step interpolates from the rotations saved at the start, so t alone sets
                // progress. t is clamped to 1 on the last frame.
                float t = Mathf.Clamp01(elapsedTime / rotationDuration);
                hourHand.rotation = Quaternion.Slerp(currentHourRotation, targetHourRotation, t);
                minuteHand.rotation = Quaternion.Slerp(currentMinuteRotation, targetMinuteRotation, t);

                yield return null;
            }
            
            OnRotateComplete?.Invoke();
            
            // Assigning the targets afterward leaves the hands exactly on them.
            hourHand.rotation = targetHourRotation;
            minuteHand.rotation = targetMinuteRotation;
        }

        /// <summary>
        /// Get a random AmPmHour from the list.
        /// </summary>
        /// <returns>A random AmPmHour.</returns>
        private AmPmHour[] GetRandomAmPmHourFromList()
        {
            return _hoursList[_randomHour.getRandom()];
        }
    
        /// <summary>
        /// Get a string array of random AmPmHour from the list.
        /// </summary>
        /// <param name="count">The number of random AmPmHour to return.</param>
        /// <returns>An array of random AmPmHour strings.</returns>
        private string[] GetOtherRandomAmPmHourFromList(int count)
        {
            Randomizer random = new Randomizer(_hoursList);
            random.randomRule.addBlock(_randomHour.randomRule.getLastBlock());
            
            List<AmPmHour[]> randomAmPmHours = new();
            for (int i = 0; i < count; i++)
            {
                randomAmPmHours.Add(_hoursList[random.getRandom()]);
            }

            List<string> randomAmPmHourStrings = new();

            foreach (AmPmHour[] randomAmPmHour in randomAmPmHours)
            {
                // Chooses one of the four times within each decoy group.
                Randomizer rnd = new Randomizer(randomAmPmHour);
                randomAmPmHourStrings.Add(randomAmPmHour[rnd.getRandom()].ToString());
            }

            return randomAmPmHourStrings.ToArray();
        }

        [System.Serializable]
        public class AmPmHour
        {
            public int hour;
            public int minutes;
            
            public override string ToString()
            {
                // D2 pads to two digits, so hour 9 and minute 0 give "09:00", the same form that
                // DigitalClock builds.
                return $"{hour:D2}:{minutes:D2}";
            }
        }
    }
}
