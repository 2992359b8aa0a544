// Stand-in for DOTween's shortcut and settings extensions (not available here): the DOxxx calls the game makes.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3> DOLocalRotate(this Transform target,
            Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, () => target.localRotation.eulerAngles,
                v => target.localRotation = Quaternion.Euler(v));
        }

        // World rotation: rotation is not composed with the parents' here, so it is the same as the local one.
        public static TweenerCore<Vector3> DORotate(this Transform target,
            Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, () => target.eulerAngles, v => target.eulerAngles = v);
        }

        /// <summary>
        /// The snapping argument is ignored in this stub, while in DOTween true rounds each value
        /// the tween writes to a whole number.
        /// </summary>
        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue,
            float duration, bool snapping = false)
        {
            return Move(target, duration, () => target.localPosition, v => target.localPosition = v, s => endValue);
        }

        /// <summary>
        /// As in DOLocalMove, snapping has no effect here, while DOTween would round the x it
        /// writes to a whole number.
        /// </summary>
        public static TweenerCore<Vector3> DOLocalMoveX(this Transform target, float endValue,
            float duration, bool snapping = false)
        {
            return Move(target, duration, () => target.localPosition,
                v => target.localPosition = new Vector3(v.x, target.localPosition.y, target.localPosition.z),
                s => new Vector3(endValue, s.y, s.z));
        }

        /// <summary>
        /// snapping is ignored here too, while DOTween would round the y it writes to a whole
        /// number.
        /// </summary>
        public static TweenerCore<Vector3> DOLocalMoveY(this Transform target, float endValue,
            float duration, bool snapping = false)
        {
            return Move(target, duration, () => target.localPosition,
                v => target.localPosition = new Vector3(target.localPosition.x, v.y, target.localPosition.z),
                s => new Vector3(s.x, endValue, s.z));
        }

        /// <summary>
        /// snapping is ignored here, while DOTween would round each position it writes to whole
        /// numbers.
        /// </summary>
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue,
            float duration, bool snapping = false)
        {
            return Move(target, duration, () => target.position, v => target.position = v, s => endValue);
        }

        /// <summary>
        /// snapping is ignored here, while DOTween would round the x it writes to a whole number.
        /// </summary>
        public static TweenerCore<Vector3> DOMoveX(this Transform target, float endValue,
            float duration, bool snapping = false)
        {
            return Move(target, duration, () => target.position,
                v => target.position = new Vector3(v.x, target.position.y, target.position.z),
                s => new Vector3(endValue, s.y, s.z));
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue,
            float duration)
        {
            return Move(target, duration, () => target.localScale, v => target.localScale = v, s => endValue);
        }

        public static TweenerCore<Vector3> DOScaleX(this Transform target, float endValue,
            float duration)
        {
            return Move(target, duration, () => target.localScale,
                v => target.localScale = new Vector3(v.x, target.localScale.y, target.localScale.z),
                s => new Vector3(endValue, s.y, s.z));
        }

        // An axis tween writes only its axis, so other code may move the others meanwhile (as DOTween's axis constraint).
        private static TweenerCore<Vector3> Move(Transform target, float duration,
            Func<Vector3> getter, Action<Vector3> setter, Func<Vector3, Vector3> endFrom)
        {
            return new TweenerCore<Vector3>(target, duration, getter, setter, endFrom, Lerp);
        }

        // Euler angles: Fast takes the shortest way on each axis, FastBeyond360 the raw difference (full turns).
        private static TweenerCore<Vector3> Rotate(Transform target, Vector3 endValue,
            float duration, RotateMode mode, Func<Vector3> getter, Action<Vector3> setter)
        {
            Func<Vector3, Vector3> endFrom = s => endValue;
            if (mode == RotateMode.Fast)
            {
                endFrom = s => new Vector3(s.x + Shortest(s.x, endValue.x), s.y + Shortest(s.y, endValue.y),
                    s.z + Shortest(s.z, endValue.z));
            }
            return new TweenerCore<Vector3>(target, duration, getter, setter, endFrom,
                Lerp);
        }

        private static float Shortest(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f)
            {
                d -= 360f;
            }
            else if (d < -180f)
            {
                d += 360f;
            }
            return d;
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color> DOColor(this Image target, Color endValue, float duration)
        {
            return ColorTween(target, duration, v => target.color = v, s => endValue);
        }

        public static TweenerCore<Color> DOFade(this Image target, float endValue, float duration)
        {
            return Fade(target, endValue, duration);
        }

        public static TweenerCore<Color> DOFade(this Text target, float endValue, float duration)
        {
            return Fade(target, endValue, duration);
        }

        public static TweenerCore<float> DOFillAmount(this Image target, float endValue,
            float duration)
        {
            float end = Math.Clamp(endValue, 0f, 1f);
            return new TweenerCore<float>(target, duration, () => target.fillAmount,
                v => target.fillAmount = v, s => end, (a, b, t) => a + (b - a) * t);
        }

        // A fade writes only the alpha.
        private static TweenerCore<Color> Fade(Graphic target, float endValue, float duration)
        {
            return ColorTween(target, duration,
                v => target.color = new Color(target.color.r, target.color.g, target.color.b, v.a),
                s => new Color(s.r, s.g, s.b, endValue));
        }

        private static TweenerCore<Color> ColorTween(Graphic target, float duration,
            Action<Color> setter, Func<Color, Color> endFrom)
        {
            return new TweenerCore<Color>(target, duration, () => target.color, setter, endFrom,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t,
                    a.a + (b.a - a.a) * t));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Tweens and sequences already play from their creation (DOTween's autoplay), so this only hands it back.
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }
}
