// Stand-in for DOTween's extension methods (TweenSettingsExtensions, TweenExtensions and the UI shortcuts
// Text.DOText, Image.DOFillAmount, RectTransform.DOAnchorPosX) and for DOTween Pro's DOTweenVisualManager.
// The engine stand-in has no UI layout pass, so a RectTransform's anchored position is its localPosition.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!t.started)
            {
                t.delayLeft = delay;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Stops the tween (with complete, first jumps to the end value and fires OnComplete). Safe on null.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                t.Kill(complete);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            float start = 0f;
            endValue = Math.Max(0f, Math.Min(1f, endValue));
            Tweener t = new Tweener(duration, () => start = target.fillAmount, v => target.fillAmount = start + (endValue - start) * v);
            t.target = target;
            return DOTween.Add(t);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            Tweener t = new Tweener(duration, () => start = target.localPosition.x, v =>
            {
                float x = start + (endValue - start) * v;
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(snapping ? (float)Math.Round(x) : x, p.y, p.z);
            });
            t.target = target;
            return DOTween.Add(t);
        }

        // Types endValue in over the duration, replacing the text that was there character by character.
        // With rich text on, tags are copied whole and don't count as characters.
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true)
        {
            string start = "";
            endValue = endValue ?? "";
            Tweener t = new Tweener(duration, () => start = target.text ?? "", v => target.text = Typed(start, endValue, v, richTextEnabled));
            t.target = target;
            return DOTween.Add(t);
        }

        private static string Typed(string start, string end, float progress, bool rich)
        {
            int visible = 0;
            for (int i = 0; i < end.Length; i++)
            {
                int close = rich && end[i] == '<' ? end.IndexOf('>', i) : -1;
                if (close > i)
                {
                    i = close;
                }
                else
                {
                    visible++;
                }
            }
            int shown = (int)Math.Round(visible * Math.Max(0f, Math.Min(1f, progress)));
            StringBuilder sb = new StringBuilder();
            int count = 0;
            for (int i = 0; i < end.Length; i++)
            {
                int close = rich && end[i] == '<' ? end.IndexOf('>', i) : -1;
                if (close > i)
                {
                    sb.Append(end, i, close - i + 1);
                    i = close;
                }
                else if (count < shown)
                {
                    sb.Append(end[i]);
                    count++;
                }
            }
            if (start.Length > shown)
            {
                sb.Append(start, shown, start.Length - shown);
            }
            return sb.ToString();
        }
    }

    // DOTween Pro: the game only switches it on and off (its inspector-made animations are not rebuilt).
    public class DOTweenVisualManager : MonoBehaviour
    {
    }
}
