/*
 * Authors' library: sits on an effect prefab. From its first frame it waits for the effect to play
 * out (the duration of the ParticleSystem on it or below it, or fallbackDuration seconds when there
 * is none), raises ParticleSystemDone and destroys its object.
 */
using System.Collections;
using EduUtils.Events;
using UnityEngine;

namespace EduUtils.Visual
{
    public class ParticleSystemCleaner : ParticleSystemEvent
    {
        [SerializeField] private float fallbackDuration = 1f;

        private void Start()
        {
            StartCoroutine(CleanWhenDone());
        }

        private IEnumerator CleanWhenDone()
        {
            ParticleSystem effect = GetComponentInChildren<ParticleSystem>();
            float duration = effect != null ? effect.main.duration : fallbackDuration;
            // Callers subscribe right after Instantiate, before Start; the extra frame keeps a zero
            // duration from firing inside Start.
            yield return null;
            yield return new WaitForSeconds(duration);
            RaiseParticleSystemDone();
            Destroy(gameObject);
        }
    }
}
