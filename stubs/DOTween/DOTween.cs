// Stand-in for DOTween (DG.Tweening), written from the scripts' calls: tweens really run. A
// manager behaviour, made on first use and gone with the scene, advances them every frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Linear,
        InExpo,
        OutQuad
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum PathType
    {
        Linear
    }

    public enum PathMode
    {
        Full3D
    }

    /// <summary>
    /// Waits its delay, takes its start value, then sets lerp(start, end, ease(t)) each frame
    /// through its loops, and calls OnComplete after the last one.
    /// </summary>
    public class Tween
    {
        internal object target;
        internal object id;
        internal bool killed;
        private readonly float duration;
        private readonly Func<Action<float>> begin;
        private Action<float> apply;
        private float delay;
        private float elapsed;
        private int loops = 1;
        private int loopsDone;
        private LoopType loopType;
        private bool unscaled;
        private Ease ease = Ease.OutQuad;
        private AnimationCurve curve;
        private TweenCallback onComplete;

        internal Tween(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            TweenManager.Add(this);
        }

        public Tween SetId(object tweenId)
        {
            id = tweenId;
            return this;
        }

        public Tween SetDelay(float seconds)
        {
            delay = seconds;
            return this;
        }

        public Tween SetEase(Ease tweenEase)
        {
            ease = tweenEase;
            return this;
        }

        /// <summary>
        /// A curve set here stays in force even when SetEase(Ease) is called afterwards; in DOTween
        /// the last SetEase call wins.
        /// </summary>
        public Tween SetEase(AnimationCurve animationCurve)
        {
            curve = animationCurve;
            return this;
        }

        public Tween SetLoops(int count, LoopType type)
        {
            loops = count;
            loopType = type;
            return this;
        }

        public Tween SetUpdate(bool ignoreTimeScale)
        {
            unscaled = ignoreTimeScale;
            return this;
        }

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>
        /// Advances by one frame; true once the tween has finished.
        /// </summary>
        internal bool Step()
        {
            float dt = unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0)
                    return false;
                dt = -delay;
            }
            apply = apply ?? begin();
            elapsed += dt;
            while (elapsed >= duration && (loops < 0 || loopsDone < loops))
            {
                loopsDone++;
                if (loopsDone == loops)
                {
                    Set(1);
                    onComplete?.Invoke();
                    return true;
                }
                elapsed = duration > 0 ? elapsed - duration : 0;
            }
            Set(elapsed / duration);
            return false;
        }

        private void Set(float t)
        {
            if (loopType == LoopType.Yoyo && loopsDone % 2 == 1)
                t = 1 - t;
            apply(curve != null ? curve.Evaluate(t) : ease == Ease.Linear ? t : ease == Ease.InExpo ? (t == 0 ? 0 : Mathf.Pow(2, 10 * (t - 1))) : t * (2 - t));
        }
    }

    /// <summary>
    /// Advances every tween each frame. A tween whose target is destroyed ends silently.
    /// </summary>
    internal class TweenManager : MonoBehaviour
    {
        private static TweenManager instance;
        private readonly List<Tween> tweens = new List<Tween>();

        internal static List<Tween> Tweens => instance == null ? new List<Tween>() : instance.tweens;

        internal static void Add(Tween tween)
        {
            // The holder object is made here without DontDestroyOnLoad, unlike DOTween, which
            // keeps its [DOTween] object across scene loads.
            if (instance == null)
                instance = new GameObject("[DOTween]").AddComponent<TweenManager>();
            instance.tweens.Add(tween);
        }

        private void Update()
        {
            foreach (Tween tween in tweens.ToList())
            {
                if (tween.killed || (tween.target is UnityEngine.Object target && target == null) || tween.Step())
                {
                    tween.killed = true;
                    tweens.Remove(tween);
                }
            }
        }
    }

    public static class DOTween
    {
        /// <summary>
        /// Removes the tweens whose id or target is the given object, without OnComplete.
        /// </summary>
        public static void Kill(object targetOrId)
        {
            foreach (Tween tween in TweenManager.Tweens.Where(x => Equals(x.id, targetOrId) || ReferenceEquals(x.target, targetOrId)))
                tween.killed = true;
        }

        public static Tween To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Run(null, duration, () => getter(), x => setter(x), (start, t) => start + (endValue - start) * t);

        /// <summary>
        /// A tween that takes its start value from the getter when it begins, then sets each
        /// frame the value that lerp makes of the start and the eased time.
        /// </summary>
        internal static Tween Run<T>(object target, float duration, Func<T> getter, Action<T> setter, Func<T, float, T> lerp) =>
            new Tween(target, duration, () =>
            {
                T start = getter();
                return t => setter(lerp(start, t));
            });
    }

    public static class DOVirtual
    {
        public static Tween Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            new Tween(null, duration, () => t => onVirtualUpdate(from + (to - from) * t));

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            new Tween(null, delay, () => t => { }).SetEase(Ease.Linear).SetUpdate(ignoreTimeScale).OnComplete(callback);
    }

    /// <summary>
    /// The shortcuts the scripts call on engine objects.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Run(target, duration, () => target.localScale, x => target.localScale = x, (start, t) => Vector3.LerpUnclamped(start, endValue, t));

        public static Tween DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Run(target, duration, () => target.position, x => target.position = x, (start, t) => Vector3.LerpUnclamped(start, endValue, t));

        public static Tween DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Run(target, duration, () => target.localRotation.eulerAngles, x => target.localRotation = Quaternion.Euler(x), (start, t) => Vector3.LerpUnclamped(start, endValue, t));

        public static Tween DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Run(target, duration, () => target.anchoredPosition, x => target.anchoredPosition = x, (start, t) => Vector3.LerpUnclamped(start, endValue, t));

        /// <summary>
        /// Moves in straight lines from the current position through the points, at an even
        /// speed along the whole path.
        /// </summary>
        public static Tween DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution) =>
            new Tween(target, duration, () =>
            {
                Vector3[] points = new[] { target.position }.Concat(path).ToArray();
                float length = points.Skip(1).Select((p, i) => Vector3.Distance(points[i], p)).Sum();
                return t =>
                {
                    float along = t * length;
                    int i = 1;
                    for (; i < points.Length - 1 && along > Vector3.Distance(points[i - 1], points[i]); i++)
                        along -= Vector3.Distance(points[i - 1], points[i]);
                    float segment = Vector3.Distance(points[i - 1], points[i]);
                    target.position = Vector3.LerpUnclamped(points[i - 1], points[i], segment > 0 ? along / segment : 1);
                };
            });

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Run(target, duration, () => target.alpha, x => target.alpha = x, (start, t) => start + (endValue - start) * t);

        public static Tween DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.Run(target, duration, () => target.volume, x => target.volume = x, (start, t) => start + (endValue - start) * t);

        public static Tween DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.Run(target, duration, () => target.color, x => target.color = x, (start, t) => Color.LerpUnclamped(start, endValue, t));

        public static Tween DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            DOTween.Run(target, duration, () => target.color, x => target.color = x, (start, t) => Color.LerpUnclamped(start, endValue, t));

        /// <summary>
        /// Shakes the camera around where it was, less and less, and ends where it began.
        /// </summary>
        public static Tween DOShakePosition(this Camera target, float duration, float strength, int vibrato, float randomness, bool snapping) =>
            DOTween.Run(target, duration, () => target.transform.position, x => target.transform.position = x,
                (start, t) => start + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * strength * (1 - t)).SetEase(Ease.Linear);
    }
}
