// Replacement for DOTween (DG.Tweening), written for the stand-in engine: tween types, sequences, eases and the hidden updater driven by the engine's simulated time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// A subset of DOTween's Ease, which has many more values and begins with Unset, so
    /// default(Ease) is Linear here but Unset in DOTween.
    /// </summary>
    public enum Ease { Linear, InSine, OutQuad, OutQuint, InBack, OutBack }

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>
    /// DOTween also has WorldAxisAdd, which does not exist here.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    /// <summary>
    /// DOTween also has the Late and Manual update types, but here only Normal and Fixed can be
    /// chosen.
    /// </summary>
    public enum UpdateType { Normal, Fixed }

    public abstract class Tween
    {
        internal const double Epsilon = 1e-5; // float frame times summed in double may fall a hair short of the end

        internal object target;
        internal float delay;
        internal int loops = 1; // -1 = forever
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal TweenCallback onStart, onComplete;
        internal bool active = true;
        internal Sequence parent;
        internal bool startupDone, playedOnce, completed;
        internal double elapsedDelay, position;
        internal int currentLoop;

        internal abstract float Duration { get; }

        // Loops forever only at top level; nested in a sequence an endless tween plays once.
        internal int LoopCount { get { return loops < 0 && parent != null ? 1 : loops; } }

        internal double FullDuration { get { return LoopCount < 0 ? double.PositiveInfinity : (double)Duration * LoopCount; } }

        internal abstract void Startup();

        internal abstract void Evaluate(int loop, float time, bool isUpdate);

        // Puts the target back to its start values (sequence restarts and rewinds).
        internal abstract void Rewind();

        // Moves to pos seconds after the tween's (delayed) start; true when it has completed.
        // isUpdate is false for Kill(true): OnStart and sequence callbacks do not fire then.
        internal bool Goto(double pos, bool isUpdate)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (isUpdate && !playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
                if (!active)
                {
                    return true;
                }
            }
            int count = LoopCount;
            float d = Duration;
            bool done = false;
            int loop;
            float t;
            if (count >= 0 && pos >= d * (double)count - Epsilon)
            {
                done = true;
                loop = Math.Max(count - 1, 0);
                t = d;
            }
            else if (d <= 0f)
            {
                loop = 0;
                t = d;
            }
            else
            {
                loop = (int)Math.Floor(pos / d);
                t = (float)(pos - loop * (double)d);
            }
            Evaluate(loop, t, isUpdate);
            if (done && !completed && active)
            {
                completed = true;
                Fire(onComplete);
            }
            return done;
        }

        // Jumps to the end (firing OnComplete) unless it loops forever.
        internal void Complete()
        {
            if (LoopCount < 0)
            {
                return;
            }
            elapsedDelay = delay;
            try
            {
                Goto(FullDuration, false);
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: tween target failed while completing: " + e.Message);
            }
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    // A tween of one value. The typed parts live in closures set up by the shortcut that made it.
    public class Tweener : Tween
    {
        readonly float duration;
        internal Action startup;
        internal Action<int, float> apply; // (loop, eased position: 0 = start, 1 = end, past 1 for Incremental loops)
        internal Action makeFrom;

        internal Tweener(object target, float duration)
        {
            this.target = target;
            this.duration = Math.Max(duration, 0f);
            ease = Ease.OutQuad;
        }

        internal override float Duration { get { return duration; } }

        internal override void Startup()
        {
            startup?.Invoke();
        }

        internal override void Evaluate(int loop, float time, bool isUpdate)
        {
            float f = duration > 0f ? time / duration : 1f;
            if (loopType == LoopType.Yoyo && (loop & 1) == 1)
            {
                f = 1f - f;
            }
            float k = Eases.Evaluate(ease, f);
            if (loopType == LoopType.Incremental)
            {
                k += loop;
            }
            apply(loop, k);
        }

        internal override void Rewind()
        {
            if (startupDone)
            {
                apply(0, 0f);
            }
            completed = false;
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public Tween tween;
            public TweenCallback callback;
            public float time;
            public bool fired;
            public double last = -1; // nested tween position last applied; -1 = not reached
        }

        readonly List<Item> items = new List<Item>();
        float duration, lastInsertTime;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal override float Duration { get { return duration; } }

        internal override void Startup()
        {
        }

        internal void DoInsert(float at, Tween t)
        {
            if (t == null || !t.active || t.parent != null || t == this)
            {
                return;
            }
            TweenManager.Remove(t);
            t.parent = this;
            items.Add(new Item { tween = t, time = at });
            lastInsertTime = at;
            duration = (float)Math.Max(duration, at + t.delay + t.FullDuration);
        }

        internal void DoAppend(Tween t)
        {
            DoInsert(duration, t);
        }

        internal void DoJoin(Tween t)
        {
            DoInsert(lastInsertTime, t);
        }

        internal void DoAppendInterval(float interval)
        {
            lastInsertTime = duration;
            duration += Math.Max(interval, 0f);
        }

        internal void DoAppendCallback(TweenCallback callback)
        {
            if (callback != null)
            {
                items.Add(new Item { callback = callback, time = duration });
            }
        }

        internal override void Evaluate(int loop, float time, bool isUpdate)
        {
            if (loop != currentLoop)
            {
                bool wasBackwards = loopType == LoopType.Yoyo && (currentLoop & 1) == 1;
                if (isUpdate)
                {
                    GotoTime(wasBackwards ? 0f : duration, true); // finish the loop that was running
                }
                if (loopType == LoopType.Yoyo)
                {
                    ResetFlags();
                }
                else
                {
                    Rewind();
                }
                currentLoop = loop;
            }
            if (loopType == LoopType.Yoyo && (loop & 1) == 1)
            {
                time = duration - time;
            }
            if (duration > 0f)
            {
                time = Eases.Evaluate(ease, time / duration) * duration;
            }
            GotoTime(time, isUpdate);
        }

        void GotoTime(float time, bool isUpdate)
        {
            // Tweens now before their start go back to their start values, latest first.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item it = items[i];
                if (it.tween != null && it.last >= 0 && time < it.time + it.tween.delay - Epsilon)
                {
                    it.last = -1;
                    it.tween.Rewind();
                }
            }
            for (int i = 0; i < items.Count && active; i++)
            {
                Item it = items[i];
                if (it.callback != null)
                {
                    if (!it.fired && time >= it.time - Epsilon)
                    {
                        it.fired = true;
                        if (isUpdate)
                        {
                            Fire(it.callback);
                        }
                    }
                    continue;
                }
                Tween t = it.tween;
                double local = time - it.time - t.delay;
                if (local < -Epsilon)
                {
                    continue;
                }
                local = Math.Min(Math.Max(local, 0), t.FullDuration);
                if (local == it.last && (t.completed || local < t.FullDuration))
                {
                    continue;
                }
                it.last = local;
                t.Goto(local, isUpdate);
            }
        }

        void ResetFlags()
        {
            foreach (Item it in items)
            {
                it.fired = false;
                if (it.tween != null)
                {
                    it.tween.completed = false;
                }
            }
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item it = items[i];
                it.fired = false;
                if (it.tween != null)
                {
                    if (it.last >= 0)
                    {
                        it.tween.Rewind();
                    }
                    it.tween.completed = false;
                    it.last = -1;
                }
            }
            currentLoop = 0;
            completed = false;
        }
    }

    public static class DOTween
    {
        public static Tweener To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Float(null, () => getter(), x => setter(x), endValue, duration);
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }
    }

    // Runs the top-level tweens; created on the first tween ("[DOTween]"), so no Init is needed.
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            TweenManager.Update(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime);
        }

        void FixedUpdate()
        {
            TweenManager.Update(UpdateType.Fixed, Time.fixedDeltaTime * Time.timeScale, Time.fixedDeltaTime);
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent component;

        internal static void Add(Tween t)
        {
            if (component == null)
            {
                // The object is not passed to DontDestroyOnLoad, unlike DOTween's updater, which
                // persists across scene loads; if it is destroyed, the null check makes the next
                // added tween create another.
                component = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static void Update(UpdateType type, float deltaTime, float unscaledDeltaTime)
        {
            if (tweens.Count == 0)
            {
                return;
            }
            // Tweens created during this pass (in callbacks) wait for the next one.
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.updateType != type)
                {
                    continue;
                }
                if (t.target is UnityEngine.Object o && o == null)
                {
                    Kill(t, false); // target destroyed
                    continue;
                }
                double dt = t.isIndependentUpdate ? unscaledDeltaTime : deltaTime;
                if (t.elapsedDelay < t.delay)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay)
                    {
                        continue;
                    }
                    dt = t.elapsedDelay - t.delay;
                }
                t.position += dt;
                bool done;
                try
                {
                    done = t.Goto(t.position, true);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: tween killed after its target failed: " + e.Message);
                    done = true;
                }
                if (done)
                {
                    Kill(t, false);
                }
            }
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (t == null || !t.active || t.parent != null)
            {
                return;
            }
            if (complete)
            {
                t.Complete();
            }
            t.active = false;
            tweens.Remove(t);
        }

        internal static int KillByTarget(object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && t.target != null && ReferenceEquals(t.target, target))
                {
                    Kill(t, complete);
                    count++;
                }
            }
            return count;
        }

        // A tween from the value at its first update (or the From() value) to end, lerp(start, end, k) unclamped.
        internal static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> adjustEnd = null)
        {
            var tw = new Tweener(target, duration);
            T start = default(T);
            T to = end;
            bool fromSet = false;
            tw.startup = () =>
            {
                if (!fromSet)
                {
                    start = get();
                }
                if (adjustEnd != null)
                {
                    to = adjustEnd(start, to);
                }
            };
            tw.apply = (loop, k) => set(lerp(start, to, k));
            tw.makeFrom = () =>
            {
                to = get();
                start = end;
                fromSet = true;
                set(end);
            };
            Add(tw);
            return tw;
        }

        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return Make(target, get, set, end, duration, (a, b, k) => a + (b - a) * k);
        }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float k)
        {
            return new Vector3(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k, a.z + (b.z - a.z) * k);
        }

        internal static Tweener Vec3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            return Make(target, get, set, end, duration, Lerp);
        }

        internal static Tweener Vec2(object target, Func<Vector2> get, Action<Vector2> set, Vector2 end, float duration)
        {
            return Make(target, get, set, end, duration, (a, b, k) => new Vector2(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k));
        }

        // Rotation to euler angles: Fast takes the short way per axis, FastBeyond360 interpolates the angles as given,
        // LocalAxisAdd adds the rotation to the one the target had when the tween started.
        internal static Tweener Rotation(object target, Func<Quaternion> get, Action<Quaternion> set, Vector3 end,
            float duration, RotateMode mode)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                Quaternion q0 = Quaternion.identity;
                return Make(target, () => { q0 = get(); return Vector3.zero; },
                    v => set(q0 * Quaternion.Euler(v)),
                    end, duration, Lerp);
            }
            Func<Vector3, Vector3, Vector3> adjust = null;
            if (mode == RotateMode.Fast)
            {
                adjust = (s, e) => new Vector3(s.x + Wrap180(e.x - s.x), s.y + Wrap180(e.y - s.y), s.z + Wrap180(e.z - s.z));
            }
            return Make(target, () => get().eulerAngles, v => set(Quaternion.Euler(v)), end, duration, Lerp, adjust);
        }

        static float Wrap180(float a)
        {
            a %= 360f;
            if (a > 180f) a -= 360f;
            else if (a < -180f) a += 360f;
            return a;
        }

        // Offsets through key points (first and last zero), spread evenly over the tween; for shakes and punches.
        internal static Tweener Path(object target, Func<Vector3> get, Action<Vector3> set, float duration, Func<Vector3[]> points)
        {
            var tw = new Tweener(target, duration);
            tw.ease = Ease.Linear;
            Vector3 start = default(Vector3);
            Vector3[] p = null;
            tw.startup = () =>
            {
                start = get();
                p = points();
            };
            tw.apply = (loop, k) =>
            {
                float f = Math.Min(Math.Max(tw.loopType == LoopType.Incremental ? k - loop : k, 0f), 1f);
                int n = p.Length - 1;
                float s = f * n;
                int i = Math.Min((int)s, n - 1);
                set(start + Lerp(p[i], p[i + 1], s - i));
            };
            Add(tw);
            return tw;
        }
    }

    // Robert Penner's easing equations (t in 0..1).
    internal static class Eases
    {
        const float BackOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InBack: return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((BackOvershoot + 1f) * t + BackOvershoot) + 1f;
                default: return Out(t, 2); // OutQuad
            }
        }

        static float Out(float t, int p)
        {
            return 1f - (float)Math.Pow(1f - t, p);
        }
    }
}
