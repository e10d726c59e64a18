// Stand-in for DOTween's DG.Tweening.Ease and its easing equations (the standard Penner curves that
// DOTween applies; Unset means DOTween's default ease, OutQuad). iTween's stand-in uses the same curves.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// Unlike DOTween's Ease, this enum has no Flash, InFlash, OutFlash or InOutFlash members and
    /// none of DOTween's internal values, so code that names them does not compile against this
    /// stub.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    internal static class EaseCurves
    {
        /// <summary>
        /// The Back overshoot is fixed at 1.70158 here, while DOTween lets SetEase pass another
        /// overshoot for the Back eases.
        /// </summary>
        private const double C1 = 1.70158;
        private const double C2 = C1 * 1.525;
        private const double C3 = C1 + 1.0;
        /// <summary>
        /// The Elastic shape is fixed by these constants here, while DOTween lets SetEase pass an
        /// amplitude and a period for the Elastic eases.
        /// </summary>
        private const double C4 = 2.0 * Math.PI / 3.0;
        private const double C5 = 2.0 * Math.PI / 4.5;

        // Maps linear progress t (0..1) through the curve; Back and Elastic overshoot 0..1 on purpose.
        public static float Evaluate(Ease ease, float progress)
        {
            double t = progress;
            double r = ease switch
            {
                Ease.Linear => t,
                Ease.InSine => 1 - Math.Cos(t * Math.PI / 2),
                Ease.OutSine => Math.Sin(t * Math.PI / 2),
                Ease.InOutSine => -(Math.Cos(Math.PI * t) - 1) / 2,
                Ease.InQuad => In(t, 2), Ease.OutQuad => Out(t, 2), Ease.InOutQuad => InOut(t, 2),
                Ease.InCubic => In(t, 3), Ease.OutCubic => Out(t, 3), Ease.InOutCubic => InOut(t, 3),
                Ease.InQuart => In(t, 4), Ease.OutQuart => Out(t, 4), Ease.InOutQuart => InOut(t, 4),
                Ease.InQuint => In(t, 5), Ease.OutQuint => Out(t, 5), Ease.InOutQuint => InOut(t, 5),
                Ease.InExpo => t <= 0 ? 0 : Math.Pow(2, 10 * t - 10),
                Ease.OutExpo => t >= 1 ? 1 : 1 - Math.Pow(2, -10 * t),
                Ease.InOutExpo => t <= 0 ? 0 : t >= 1 ? 1 : t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2,
                Ease.InCirc => 1 - Math.Sqrt(1 - t * t),
                Ease.OutCirc => Math.Sqrt(1 - (t - 1) * (t - 1)),
                Ease.InOutCirc => t < 0.5 ? (1 - Math.Sqrt(1 - 4 * t * t)) / 2 : (Math.Sqrt(1 - Math.Pow(-2 * t + 2, 2)) + 1) / 2,
                Ease.InElastic => t <= 0 || t >= 1 ? t : -Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * C4),
                Ease.OutElastic => t <= 0 || t >= 1 ? t : Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * C4) + 1,
                Ease.InOutElastic => t <= 0 || t >= 1 ? t : t < 0.5
                    ? -(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * C5)) / 2
                    : Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * C5) / 2 + 1,
                Ease.InBack => C3 * t * t * t - C1 * t * t,
                Ease.OutBack => 1 + C3 * Math.Pow(t - 1, 3) + C1 * Math.Pow(t - 1, 2),
                Ease.InOutBack => t < 0.5
                    ? Math.Pow(2 * t, 2) * ((C2 + 1) * 2 * t - C2) / 2
                    : (Math.Pow(2 * t - 2, 2) * ((C2 + 1) * (t * 2 - 2) + C2) + 2) / 2,
                Ease.InBounce => 1 - OutBounce(1 - t),
                Ease.OutBounce => OutBounce(t),
                Ease.InOutBounce => t < 0.5 ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2,
                _ => Out(t, 2),
            };
            return (float)r;
        }

        private static double In(double t, int power)
        {
            return Math.Pow(t, power);
        }

        private static double Out(double t, int power)
        {
            return 1 - Math.Pow(1 - t, power);
        }

        private static double InOut(double t, int power)
        {
            return t < 0.5 ? Math.Pow(2, power - 1) * Math.Pow(t, power) : 1 - Math.Pow(-2 * t + 2, power) / 2;
        }

        private static double OutBounce(double t)
        {
            const double n1 = 7.5625;
            const double d1 = 2.75;
            if (t < 1 / d1)
            {
                return n1 * t * t;
            }
            if (t < 2 / d1)
            {
                t -= 1.5 / d1;
                return n1 * t * t + 0.75;
            }
            if (t < 2.5 / d1)
            {
                t -= 2.25 / d1;
                return n1 * t * t + 0.9375;
            }
            t -= 2.625 / d1;
            return n1 * t * t + 0.984375;
        }
    }
}
