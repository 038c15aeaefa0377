// Stand-in for DOTween (DG.Tweening): Transform.DOScale, a linear scale tween run on the engine's frames.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenRunner.Add(new Tweener(target, target.localScale, endValue, duration));
        }
    }

    public class Tweener
    {
        private readonly Transform _target;
        private readonly Vector3 _from;
        private readonly Vector3 _to;
        private readonly float _duration;
        private float _elapsed;

        internal Tweener(Transform target, Vector3 from, Vector3 to, float duration)
        {
            _target = target;
            _from = from;
            _to = to;
            _duration = duration;
        }

        /// <summary>
        /// Moves the tween on by deltaTime; false once it has ended or its target is gone.
        /// </summary>
        internal bool Step(float deltaTime)
        {
            if (_target == null)
            {
                return false;
            }
            _elapsed += deltaTime;
            var t = _duration <= 0f ? 1f : Mathf.Clamp01(_elapsed / _duration);
            // The scale moves linearly from start to end here, whereas DOTween eases a tween with
            // its default ease, OutQuad, unless another ease is set.
            _target.localScale = Vector3.Lerp(_from, _to, t);
            return t < 1f;
        }
    }

    internal class TweenRunner : MonoBehaviour
    {
        private static TweenRunner _instance;
        private readonly List<Tweener> _tweens = new List<Tweener>();

        internal static Tweener Add(Tweener tweener)
        {
            if (_instance == null)
            {
                var host = new GameObject("[DOTween]");
                DontDestroyOnLoad(host);
                _instance = host.AddComponent<TweenRunner>();
            }
            _instance._tweens.Add(tweener);
            return tweener;
        }

        private void Update()
        {
            _tweens.RemoveAll(tween => !tween.Step(Time.deltaTime));
        }
    }
}
