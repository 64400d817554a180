/*
 * Authors' library: a full-screen black cover used to swap a round out of sight. FadeInOut fades it
 * in, reports VISIBLE once the screen is fully covered, fades it out and reports INVISIBLE once the
 * screen is clear; IN_TRANSITION is reported as each fade starts.
 */
using System.Collections;
using UnityEngine;

namespace EduUtils.Visual.FadeScreen
{
    public enum FadeState
    {
        INVISIBLE,
        IN_TRANSITION,
        VISIBLE
    }

    public class FadeScreen : MonoBehaviour
    {
        /// <summary>
        /// World size of the cover; far larger than any camera view of these games.
        /// </summary>
        private const float CoverSize = 1000f;

        public delegate void FadeDelegate(FadeScreen target, FadeState state);

        public event FadeDelegate FadeEvent;

        private SpriteRenderer _cover;
        private Coroutine _fade;

        /// <summary>
        /// Makes the cover on top of sortingLayer, in initialState, without reporting it.
        /// </summary>
        public static FadeScreen CreateFadeScreen(FadeState initialState, string sortingLayer)
        {
            var coverObject = new GameObject("FadeScreen");
            coverObject.transform.localScale = new Vector3(CoverSize, CoverSize, 1f);

            // A one-unit sprite scaled up to CoverSize; it is tinted black, so the texture's own
            // colour does not show.
            var texture = new Texture2D(1, 1);
            var cover = coverObject.AddComponent<SpriteRenderer>();
            cover.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f), 1f);
            cover.sortingLayerName = sortingLayer;
            cover.sortingOrder = short.MaxValue;

            var fadeScreen = coverObject.AddComponent<FadeScreen>();
            fadeScreen._cover = cover;
            fadeScreen.SetAlpha(initialState == FadeState.VISIBLE ? 1f : 0f);
            return fadeScreen;
        }

        /// <summary>
        /// Fades in over fadeInTime seconds, then out over fadeOutTime seconds; a fade still running
        /// is dropped.
        /// </summary>
        public void FadeInOut(float fadeInTime, float fadeOutTime)
        {
            if (_fade != null)
            {
                StopCoroutine(_fade);
            }
            _fade = StartCoroutine(FadeInOutRoutine(fadeInTime, fadeOutTime));
        }

        private IEnumerator FadeInOutRoutine(float fadeInTime, float fadeOutTime)
        {
            Report(FadeState.IN_TRANSITION);
            yield return FadeTo(1f, fadeInTime);
            Report(FadeState.VISIBLE);

            Report(FadeState.IN_TRANSITION);
            yield return FadeTo(0f, fadeOutTime);
            _fade = null;
            Report(FadeState.INVISIBLE);
        }

        private IEnumerator FadeTo(float alpha, float duration)
        {
            float startAlpha = _cover.color.a;
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                SetAlpha(Mathf.Lerp(startAlpha, alpha, time / duration));
                yield return null;
            }
            SetAlpha(alpha);
        }

        private void SetAlpha(float alpha)
        {
            _cover.color = new Color(0f, 0f, 0f, alpha);
            // A clear cover is not drawn at all.
            _cover.enabled = alpha > 0f;
        }

        private void Report(FadeState state)
        {
            FadeEvent?.Invoke(this, state);
        }
    }
}
