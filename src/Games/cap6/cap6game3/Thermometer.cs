/*
 * Shows a temperature change by shrinking the object's x scale by 0.023 per segment, one
 * 0.05-second tween each, then waits two seconds and runs the callback. ResetThermometer restores
 * scale 1.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Games.cap6.cap6game3
{
    public class Thermometer : MonoBehaviour
    {
        public void SetTemperature(int segments, Action complete)
        {
            StartCoroutine(ScaleTemperature(segments,complete));
        }

        public void ResetThermometer()
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        
        private IEnumerator ScaleTemperature(int segments, Action Complete)
        {
            // Zero or negative segments skip the loop, but the callback still runs after the wait.
            for (int i = 0; i < segments; i++)
            {
                // Each step starts from the current scale, so steps add up: five segments take x
                // from 1 to 0.885.
                Vector3 targetScale = transform.localScale;
        
                targetScale.x -= 0.023f;
                yield return transform.DOScale(targetScale, 0.05f).SetEase(Ease.Linear).WaitForCompletion();
            }
            yield return new WaitForSeconds(2f);
            Complete?.Invoke();
        }
    }
}
