// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions: the chained settings (SetEase,
// SetDelay, SetLoops, From, OnComplete, Sequence.Append) and the controls (Kill, WaitForCompletion).
// Settings return the tween's own type so chains keep it; they count only before the tween starts.
using System;
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!t.started && t.owner == null) t.delay = Math.Max(0f, delay);
            return t;
        }

        // loops: how many times it plays (-1 = forever); Yoyo plays every other loop backwards,
        // Incremental starts each loop where the last ended.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t.started || t.owner != null) return t;
            t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // Plays from fromValue to the tween's end value; a float on a Vector3 tween stands for all three axes.
        public static Tweener From(this Tweener t, float fromValue, bool setImmediately = true)
        {
            return t.From(t.scalar ? new Vector3(fromValue, 0f, 0f) : new Vector3(fromValue, fromValue, fromValue), setImmediately);
        }

        public static Tweener From(this Tweener t, Vector3 fromValue, bool setImmediately = true)
        {
            if (t.started) return t;
            t.hasFrom = true;
            t.start = fromValue;
            if (setImmediately) t.set(fromValue);
            return t;
        }

        // Adds t at the current end of the sequence; the sequence then owns it.
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t, s.duration);
            return s;
        }
    }

    public static class TweenExtensions
    {
        // Kills the tween; its OnComplete runs only if complete is true (it is first sent to its end).
        public static void Kill(this Tween t, bool complete = false)
        {
            DOTween.Kill(t, complete);
        }

        // For a coroutine: `yield return tween.WaitForCompletion();` resumes once the tween has ended or died.
        public static IEnumerator WaitForCompletion(this Tween t)
        {
            while (!t.completed && !t.killed)
            {
                yield return null;
            }
        }
    }
}
