// Stand-in for DOTween (DG.Tweening): the tween types (Tween, Tweener, Sequence), the Ease / LoopType /
// RotateMode enums, the callback and getter/setter delegates, the ease curves and DOTween's frame driver.
// Tweens advance on the stand-in host's frames (Host.Tick), start in the frame after the one they are made in,
// read their start value when they really start (after the delay) and die with Host.Reset (Host.Cleared).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, OutQuad, InOutQuad, OutCubic, InBack, OutBack, InOutBack }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal float delay, duration, waited, elapsed, at;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal object target;
        internal TweenCallback onComplete;
        internal bool started, completed, killed;
        internal int bornFrame;
        internal Sequence owner;

        // Frame times summed in float fall a hair short of round durations; this much short counts as there.
        const float Slack = 1e-4f;

        internal Tween()
        {
            bornFrame = Time.frameCount;
            DOTween.Add(this);
        }

        // Time from the end of the delay to the end of the last loop.
        internal float Full => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal abstract void Startup();

        // e: eased progress of the current loop; loop: loops already done (used by Incremental)
        internal abstract void Render(float e, int loop);

        internal virtual bool TargetGone()
        {
            return target is UnityEngine.Object o && o == null;
        }

        internal virtual void Die()
        {
            killed = true;
        }

        // Puts the tween at pos seconds past its delay; OnComplete fires once, when the end is reached.
        internal void Goto(float pos)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            int loop = 0;
            float t = 1f;
            bool end = pos >= Full;
            if (end)
            {
                loop = loops - 1;
            }
            else if (duration > 0f)
            {
                loop = (int)(pos / duration);
                if (loops > 0 && loop > loops - 1) loop = loops - 1;
                t = Math.Min(1f, (pos - loop * duration) / duration);
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            Render(Easing.Apply(ease, t), loopType == LoopType.Incremental ? loop : 0);
            if (end && !completed)
            {
                completed = true;
                DOTween.Call(onComplete);
            }
        }

        // One frame of a top-level tween: the delay first, then the timeline; auto-killed at its end.
        internal void Advance(float dt)
        {
            if (waited < delay)
            {
                waited += dt;
                if (waited < delay - Slack) return;
                dt = Math.Max(0f, waited - delay);
                waited = delay;
            }
            elapsed += dt;
            if (elapsed >= Full - Slack) elapsed = Full;
            Goto(elapsed);
            if (completed) Die();
        }
    }

    // A tween of one value, held as a Vector3 (a float tween uses x only).
    public class Tweener : Tween
    {
        internal Func<Vector3> get;
        internal Action<Vector3> set;
        internal Vector3 start, end, change;
        internal bool scalar, hasFrom, snap;
        internal Func<Vector3, Vector3, Vector3> diff;   // end - start by default (shortest angles for RotateMode.Fast)
        internal Func<float, Vector3> offset;            // added displacement over the progress (jump arc, shake)

        internal Tweener(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            this.target = target;
            this.get = get;
            this.set = set;
            this.end = end;
            this.duration = duration;
        }

        internal override void Startup()
        {
            if (!hasFrom) start = get();
            change = diff != null ? diff(start, end) : end - start;
        }

        internal override void Render(float e, int loop)
        {
            Vector3 v = start + change * (e + loop);
            if (offset != null) v += offset(e);
            if (snap) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
            set(v);
        }
    }

    // A timeline of nested tweens, each at its own start time; its ease warps the whole timeline.
    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> items = new List<Tween>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(Tween t, float position)
        {
            if (t == null || t.owner != null || t.started || t.loops < 0) return;
            t.owner = this;
            t.at = position;
            items.Add(t);
            duration = Math.Max(duration, position + t.delay + t.Full);
        }

        internal override void Startup()
        {
        }

        internal override void Render(float e, int loop)
        {
            float pos = e * duration;
            foreach (Tween t in items)
            {
                float p = e >= 1f ? t.Full : pos - t.at - t.delay;
                if (p >= 0f) t.Goto(Math.Min(p, t.Full));
                else if (t.started) t.Goto(0f);
            }
        }

        internal override bool TargetGone()
        {
            return base.TargetGone() || items.Exists(t => t.TargetGone());
        }

        internal override void Die()
        {
            base.Die();
            foreach (Tween t in items) t.Die();
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> live = new List<Tween>();

        static DOTween()
        {
            Host.Tick += Update;
            Host.Cleared += () =>
            {
                foreach (Tween t in live) t.Die();
                live.Clear();
            };
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new Tweener(null, () => new Vector3(getter(), 0f, 0f), v => setter(v.x), new Vector3(endValue, 0f, 0f), duration) { scalar = true };
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Add(Tween t)
        {
            live.Add(t);
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (t == null || t.killed || t.owner != null) return;
            if (complete && !t.completed && t.loops >= 0)
            {
                t.waited = t.delay;
                t.Goto(t.Full);
            }
            t.Die();
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in live.ToArray())
            {
                if (t.killed || t.owner != null || !ReferenceEquals(t.target, target)) continue;
                Kill(t, complete);
                n++;
            }
            return n;
        }

        // A callback that throws is logged and the other tweens go on, as in the engine's own loop.
        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        // Tweens made during this frame (before or inside this tick) start on the next one.
        static void Update(float dt)
        {
            foreach (Tween t in live.ToArray())
            {
                if (t.killed || t.owner != null || t.bornFrame == Time.frameCount) continue;
                if (t.TargetGone()) t.Die();
                else t.Advance(dt);
            }
            live.RemoveAll(t => t.killed || t.owner != null);
        }
    }

    // Standard ease curves over t in [0, 1] (Back overshoot 1.70158).
    static class Easing
    {
        const float C1 = 1.70158f, C2 = C1 * 1.525f, C3 = C1 + 1f;

        internal static float Apply(Ease ease, float t)
        {
            float u = t - 1f;
            switch (ease)
            {
                case Ease.OutQuad: return 1f - u * u;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * u * u;
                case Ease.OutCubic: return 1f + u * u * u;
                case Ease.InBack: return C3 * t * t * t - C1 * t * t;
                case Ease.OutBack: return 1f + C3 * u * u * u + C1 * u * u;
                case Ease.InOutBack:
                    float a = 2f * t, b = 2f * t - 2f;
                    return t < 0.5f ? a * a * ((C2 + 1f) * a - C2) / 2f : (b * b * ((C2 + 1f) * b + C2) + 2f) / 2f;
                default: return t;
            }
        }
    }
}
