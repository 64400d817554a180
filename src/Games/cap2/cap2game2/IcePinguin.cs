/*
 * A penguin with a draining bar. InitPinguin picks the penguin picture and starts the bar at 100,
 * draining to 0 over pinguinBarTime. When the bar empties, the penguin turns sad (state 1) and
 * OnSad fires. OnCalcComplete adds percentageToIncrease to the bar and restarts the drain.
 */
using EduUtils.Events;
using EduUtils.Visual;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap2.cap2game2
{
    public class IcePinguin : MonoBehaviour
    {

        [SerializeField] private ObjectSequence pinguinSequence;

        [SerializeField] private ObjectSequence iceSequence;

        [SerializeField] private ScalingBar pinguinBar;

        [SerializeField] private float pinguinBarTime = 20;


        [SerializeField] private float percentageToIncrease = 25f;
      
        /// <summary>
        /// State children of the chosen penguin picture. This is set in InitPinguin, so
        /// SetPinguinState needs InitPinguin to run first.
        /// </summary>
        private ObjectSequence _pinguinStateSequence;
        
        /// <summary>
        /// The running drain tween, kept so OnCalcComplete can stop it.
        /// </summary>
        private Tween tw;
      
        public event UnityAction OnSad;
        

        public void InitPinguin(int pinguinIndex)
        {
            if (pinguinIndex < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(pinguinIndex));
            }

            pinguinSequence.setCurrentChildIndex(pinguinIndex);
            _pinguinStateSequence = pinguinSequence.CurrentChild.GetComponent<ObjectSequence>();
            pinguinBar.precentage = 100f;
            ScaleBar();
        }

        public void SetPinguinState(int stateIndex)
        {
            if (stateIndex < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(stateIndex));
            }

            _pinguinStateSequence.setCurrentChildIndex(stateIndex);
        }

        public void OnCalcComplete()
        {
            if (tw != null)
            {
                // Stops the old drain, so two tweens never write to the bar at once.
                tw.Kill();
            }

            SetPinguinState(0);
            // For example, a bar at 40 rises to 65 with the default 25, then drains from 65.
            pinguinBar.precentage += percentageToIncrease;
            _pinguinStateSequence.setCurrentChildIndex(0);

            ScaleBar();
        }

        private void ScaleBar()
        {
            // Drains linearly over pinguinBarTime, so a bar restarted higher drains faster and
            // still hits 0 after pinguinBarTime.
            tw = DOTween.To(() => pinguinBar.precentage, x => pinguinBar.precentage = x, 0, pinguinBarTime)
                .SetDelay(Random.value).SetEase(Ease.Linear).OnComplete(() =>
               
                {
                    SetPinguinState(1);
                    OnSad?.Invoke();
                });
        }
    }
}
