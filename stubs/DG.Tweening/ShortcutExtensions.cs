// Stand-in for DOTween's shortcut extensions (ShortcutExtensions and the sprite module): the DO* methods
// the games call on Transform and SpriteRenderer, and DOKill. Each makes a tween targeting that component.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Builds DOTween-style tweens on a Transform's position, scale and rotation and on a
    /// SpriteRenderer's alpha, each a Tweener over a Vector3 (float tweens use x only), and kills
    /// tweens by target with DOKill. DOJump adds a parabolic y offset per hop to a linear move
    /// inside a Sequence. DOShakeRotation interpolates between random points that shrink linearly
    /// to zero. Unlike DOTween, DOMove, DOMoveX, DOLocalMoveY and DOJump here take no snapping
    /// argument, and DOShakeRotation takes no randomness or fadeOut argument and always fades out.
    /// </summary>
    public static class ShortcutExtensions
    {
        static readonly System.Random shakeRandom = new System.Random();

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(target, false, false, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            Tweener t = Axis(target, true, false, endValue, duration);
            t.snap = snapping;
            return t;
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, true, true, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotation(new Tweener(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration), mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotation(new Tweener(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration), mode);
        }

        // Moves to endValue while hopping numJumps times, jumpPower high (an arc on y), in one sequence.
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            int jumps = Math.Max(1, numJumps);
            Tweener move = target.DOMove(endValue, duration);
            move.ease = Ease.Linear;
            move.offset = e =>
            {
                float p = Math.Min(e, 1f) * jumps, f = p - (float)Math.Floor(p);
                return new Vector3(0f, jumpPower * 4f * f * (1f - f), 0f);
            };
            Sequence s = DOTween.Sequence();
            s.target = target;
            s.ease = Ease.OutQuad;
            s.Add(move, 0f);
            return s;
        }

        // Shakes the local rotation on every axis up to strength degrees, vibrato shakes a second, fading out,
        // and ends on the rotation it started from.
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10)
        {
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            Vector3[] points = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                float s = strength * (1f - (float)i / n);
                points[i] = new Vector3(Rand(s), Rand(s), Rand(s));
            }
            Tweener t = new Tweener(target, () => target.localEulerAngles, v => target.localEulerAngles = v, Vector3.zero, duration);
            t.ease = Ease.Linear;
            t.diff = (a, b) => Vector3.zero;
            t.offset = e =>
            {
                float p = Math.Clamp(e, 0f, 1f) * n;
                int i = Math.Min((int)p, n - 1);
                return points[i] + (points[i + 1] - points[i]) * (p - i);
            };
            return t;
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return new Tweener(target, () => new Vector3(target.color.a, 0f, 0f), v =>
            {
                Color c = target.color;
                c.a = v.x;
                target.color = c;
            }, new Vector3(endValue, 0f, 0f), duration) { scalar = true };
        }

        // Kills the tweens targeting this component (completing them first if asked); returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.KillTarget(target, complete);
        }

        // A float tween of x or y of the world or local position; the other coordinates are left alone.
        static Tweener Axis(Transform target, bool y, bool local, float endValue, float duration)
        {
            return new Tweener(target, () =>
            {
                Vector3 p = local ? target.localPosition : target.position;
                return new Vector3(y ? p.y : p.x, 0f, 0f);
            }, v =>
            {
                Vector3 p = local ? target.localPosition : target.position;
                if (y) p.y = v.x;
                else p.x = v.x;
                if (local) target.localPosition = p;
                else target.position = p;
            }, new Vector3(endValue, 0f, 0f), duration) { scalar = true };
        }

        static Tweener Rotation(Tweener t, RotateMode mode)
        {
            if (mode == RotateMode.Fast)
            {
                t.diff = (a, b) => new Vector3(Shortest(b.x - a.x), Shortest(b.y - a.y), Shortest(b.z - a.z));
            }
            return t;
        }

        static float Shortest(float degrees)
        {
            float d = ((degrees % 360f) + 540f) % 360f - 180f;
            return d == -180f && degrees > 0f ? 180f : d;
        }

        static float Rand(float strength)
        {
            return (float)(shakeRandom.NextDouble() * 2.0 - 1.0) * strength;
        }
    }
}
