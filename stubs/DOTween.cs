// A small replacement for DOTween (DG.Tweening), not the package: DOMove moves a transform in a
// straight line to its end over a duration of scaled game time, a step each frame, from one
// runner object in the scene, and ends exactly at the end. A destroyed target stops its tween.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static void DOMove(this Transform target, Vector3 endValue, float duration) => DOTweenComponent.Add(target, endValue, duration);
    }

    public class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent runner;
        readonly List<Tween> tweens = new List<Tween>();

        class Tween { public Transform target; public Vector3 from, to; public float duration, elapsed; }

        internal static void Add(Transform target, Vector3 endValue, float duration)
        {
            if (runner == null) runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            runner.tweens.Add(new Tween { target = target, from = target.position, to = endValue, duration = duration });
        }

        void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (tween.target == null)
                {
                    tweens.Remove(tween);
                    continue;
                }
                tween.elapsed += Time.deltaTime;
                float part = tween.duration > 0 ? Mathf.Clamp(tween.elapsed / tween.duration, 0, 1) : 1;
                tween.target.position = part < 1 ? tween.from + (tween.to - tween.from) * part : tween.to;
                if (part >= 1) tweens.Remove(tween);
            }
        }
    }
}
