// Stand-in for DOTween (not available here): real tweens on the engine clock.
// Tweens autoplay on creation, as DOTween does; each frame of UnityEngine.EngineHost advances them.
using System;
using System.Collections.Generic;
using UnityEngine;

// The game only `using`s this namespace: one empty marker type.
namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions
    {
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these two eases exist here. DOTween's Ease has many more, such as Linear and InSine, so
    /// other names will not compile against this stub.
    /// </summary>
    public enum Ease
    {
        OutQuad,
        OutBack
    }

    /// <summary>
    /// DOTween's RotateMode also has WorldAxisAdd and LocalAxisAdd, which this stub lacks.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public static class DOTween
    {
        // Slack for float sums of 1/60 s steps, so a 1 s tween ends on frame 60.
        internal const float Epsilon = 1e-4f;

        private static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            EngineHost.OnFrameUpdate += Update;
            EngineHost.OnReset += tweens.Clear;
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        // Tweens created inside callbacks join the list and get their first step next frame.
        private static void Update(float deltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.done || t.sequenced)
                {
                    continue;
                }
                try
                {
                    if (t.Step(deltaTime, out _))
                    {
                        t.done = true;
                        if (!t.killed)
                        {
                            Fire(t.onComplete);
                        }
                    }
                }
                catch (Exception ex)
                {
                    t.done = true;
                    EngineHost.ReportError(ex);
                }
            }
            tweens.RemoveAll(t => t.done || t.sequenced);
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
            catch (Exception ex)
            {
                EngineHost.ReportError(ex);
            }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                default:
                    return -t * (t - 2f);
            }
        }
    }

    public abstract class Tween
    {
        internal float delay;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool sequenced;
        internal bool killed;
        internal bool done;
        private float waited;
        private bool running;

        protected Tween()
        {
            DOTween.Add(this);
        }

        // Advances by dt; true once finished (completed, or killed when its target is gone).
        // leftover = the part of dt not used, passed on to the next tween of a sequence.
        internal bool Step(float dt, out float leftover)
        {
            leftover = 0f;
            if (TargetLost)
            {
                killed = true;
                return true;
            }
            if (!running)
            {
                waited += dt;
                if (waited + DOTween.Epsilon < delay)
                {
                    return false;
                }
                running = true;
                dt = Math.Max(0f, waited - delay);
                Startup();
            }
            return Run(dt, out leftover);
        }

        internal abstract bool TargetLost { get; }

        internal abstract void Startup();

        internal abstract bool Run(float dt, out float leftover);
    }

    public abstract class Tweener : Tween
    {
        private readonly UnityEngine.Object target;
        private readonly float duration;
        private float elapsed;

        internal Tweener(UnityEngine.Object target, float duration)
        {
            this.target = target;
            this.duration = duration;
        }

        // Unity's fake null: a destroyed target compares equal to null.
        internal override bool TargetLost => target == null;

        internal override bool Run(float dt, out float leftover)
        {
            elapsed += dt;
            if (elapsed + DOTween.Epsilon >= duration)
            {
                ApplyEnd();
                leftover = Math.Max(0f, elapsed - duration);
                return true;
            }
            Apply(DOTween.Evaluate(ease, elapsed / duration));
            leftover = 0f;
            return false;
        }

        internal abstract void Apply(float eased);

        internal abstract void ApplyEnd();
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> children = new List<Tween>();
        private int index;

        internal Sequence()
        {
        }

        internal void Add(Tween t)
        {
            t.sequenced = true;
            children.Add(t);
        }

        internal override bool TargetLost => false;

        internal override void Startup()
        {
        }

        // Children run one after another; a child whose target is gone kills the sequence.
        internal override bool Run(float dt, out float leftover)
        {
            leftover = 0f;
            while (index < children.Count)
            {
                Tween child = children[index];
                if (!child.Step(dt, out dt))
                {
                    return false;
                }
                if (child.killed)
                {
                    killed = true;
                    return true;
                }
                index++;
                DOTween.Fire(child.onComplete);
            }
            leftover = dt;
            return true;
        }
    }
}

namespace DG.Tweening.Core
{
    // A tween of one value of type T.
    public class TweenerCore<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly Func<T, T> endFrom;
        private readonly Func<T, T, float, T> lerp;
        private T startValue;
        private T endValue;

        // endFrom gives the end value from the start value read when the tween starts.
        internal TweenerCore(UnityEngine.Object target, float duration, Func<T> getter, Action<T> setter,
            Func<T, T> endFrom, Func<T, T, float, T> lerp) : base(target, duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endFrom = endFrom;
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            startValue = getter();
            endValue = endFrom(startValue);
        }

        internal override void Apply(float eased)
        {
            setter(lerp(startValue, endValue, eased));
        }

        internal override void ApplyEnd()
        {
            setter(endValue);
        }
    }
}
