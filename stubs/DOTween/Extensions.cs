// Replacement for DOTween (DG.Tweening), written for the stand-in engine: the shortcut, sequence, settings and control extension methods the game calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Kills the top-level tweens whose target is this object (tweens nested in sequences are untouched).
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillByTarget(target, complete);
        }

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return TweenManager.Float(target, () => target.fieldOfView, x => target.fieldOfView = x, endValue, duration);
        }

        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f)
        {
            Transform tr = target.transform;
            return TweenManager.Path(target, () => tr.localPosition, v => tr.localPosition = v, duration,
                () => ShakePoints(duration, new Vector3(strength, strength, strength), vibrato, randomness));
        }

        public static Tweener DOShakeRotation(this Camera target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f)
        {
            Transform tr = target.transform;
            return TweenManager.Path(target, () => tr.localRotation.eulerAngles, v => tr.localRotation = Quaternion.Euler(v), duration,
                () => ShakePoints(duration, strength, vibrato, randomness));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.Vec3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return LocalMoveAxis(target, 0, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return LocalMoveAxis(target, 1, endValue, duration);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return LocalMoveAxis(target, 2, endValue, duration);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return TweenManager.Rotation(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.Rotation(target, () => target.rotation, q => target.rotation = q, endValue, duration, RotateMode.Fast);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.Vec3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        // Springs the scale by punch and back to where it started.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return TweenManager.Path(target, () => target.localScale, v => target.localScale = v, duration,
                () => PunchPoints(punch, duration, vibrato, elasticity));
        }

        public static Tweener DOMove(this Rigidbody target, Vector3 endValue, float duration)
        {
            return TweenManager.Vec3(target, () => target.transform.position, v => SetPosition(target, v), endValue, duration);
        }

        public static Tweener DOMoveX(this Rigidbody target, float endValue, float duration)
        {
            return TweenManager.Float(target, () => target.transform.position.x,
                x => { Vector3 p = target.transform.position; p.x = x; SetPosition(target, p); }, endValue, duration);
        }

        public static Tweener DORotate(this Rigidbody target, Vector3 endValue, float duration)
        {
            // Writes rotation and transform.rotation directly each frame, whereas DOTween's
            // Rigidbody DORotate passes each value to Rigidbody.MoveRotation.
            return TweenManager.Rotation(target, () => target.rotation,
                q => { target.rotation = q; target.transform.rotation = q; }, endValue, duration, RotateMode.Fast);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenManager.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return TweenManager.Float(target, () => target.color.a,
                a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Math.Min(Math.Max(endValue, 0f), 1f);
            return TweenManager.Float(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return TweenManager.Vec2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return TweenManager.Vec2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        static Tweener LocalMoveAxis(Transform target, int axis, float endValue, float duration)
        {
            return TweenManager.Float(target, () => target.localPosition[axis],
                v => { Vector3 p = target.localPosition; p[axis] = v; target.localPosition = p; }, endValue, duration);
        }

        /// <summary>
        /// Sets position and transform.position directly, so the body is placed rather than moved
        /// through physics, whereas DOTween's Rigidbody DOMove and DOMoveX pass each value to
        /// Rigidbody.MovePosition.
        /// </summary>
        static void SetPosition(Rigidbody body, Vector3 p)
        {
            body.position = p;
            body.transform.position = p;
        }

        // vibrato shakes a second, each roughly opposite the last (randomness degrees of spread), decaying to zero.
        static Vector3[] ShakePoints(float duration, Vector3 strength, int vibrato, float randomness)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var p = new Vector3[n + 1];
            float mix = Math.Min(Math.Max(randomness / 180f, 0f), 1f);
            Vector3 dir = RandomDirection();
            for (int i = 1; i < n; i++)
            {
                Vector3 r = RandomDirection();
                Vector3 d = -dir * (1f - mix) + r * mix;
                dir = d.magnitude > 1e-4f ? d.normalized : r;
                p[i] = Vector3.Scale(dir, strength) * (1f - (float)(i - 1) / n);
            }
            return p;
        }

        static Vector3 RandomDirection()
        {
            while (true)
            {
                var v = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
                float l = v.magnitude;
                if (l > 1e-3f && l <= 1f)
                {
                    return v.normalized;
                }
            }
        }

        // Full punch, then alternate sides with shrinking size (the back swings scaled by elasticity), ending at zero.
        static Vector3[] PunchPoints(Vector3 punch, float duration, int vibrato, float elasticity)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            elasticity = Math.Min(Math.Max(elasticity, 0f), 1f);
            var p = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                float amount = (float)(n - i + 1) / n * (i % 2 == 1 ? 1f : -elasticity);
                p[i] = punch * amount;
            }
            return p;
        }
    }

    /// <summary>
    /// These setters have no null or active check, so a null tween throws and a killed one is still
    /// changed, while in DOTween each returns a null or inactive tween untouched.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.DoAppend(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.DoJoin(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.DoAppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.DoAppendCallback(callback);
            return s;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops < 0 ? -1 : Math.Max(loops, 1);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        /// <summary>
        /// Only isIndependentUpdate changes here, while DOTween's overload also sets the update
        /// type back to its default, which is Normal unless configured otherwise.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>
        /// Only updateType changes here, while DOTween's overload also resets the time-scale
        /// independence to its default.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween
        {
            t.updateType = updateType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = Math.Max(delay, 0f);
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // The target jumps to the given end value now and tweens back to the value it had.
        public static T From<T>(this T t) where T : Tweener
        {
            t.makeFrom?.Invoke();
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Tweens play on creation; kept for callers.
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }

        // Null, killed and nested tweens are ignored. complete: jump to the end and fire OnComplete (not for endless loops).
        public static void Kill(this Tween t, bool complete = false)
        {
            TweenManager.Kill(t, complete);
        }
    }
}
