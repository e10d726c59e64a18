// Stand-in for Valkyrie.VPaint.HSBColor (from the VPaint plug-in): a colour as hue, saturation,
// brightness (all 0..1) and alpha, converted to and from UnityEngine.Color.
using System;
using UnityEngine;

namespace Valkyrie.VPaint
{
    public struct HSBColor
    {
        public float h;
        public float s;
        public float b;
        public float a;

        public HSBColor(float h, float s, float b, float a = 1f)
        {
            this.h = h;
            this.s = s;
            this.b = b;
            this.a = a;
        }

        public HSBColor(Color color)
        {
            float max = Math.Max(color.r, Math.Max(color.g, color.b));
            float min = Math.Min(color.r, Math.Min(color.g, color.b));
            float delta = max - min;
            float hue = 0f;
            if (delta > 0f)
            {
                if (max == color.r)
                {
                    hue = (color.g - color.b) / delta;
                }
                else if (max == color.g)
                {
                    hue = (color.b - color.r) / delta + 2f;
                }
                else
                {
                    hue = (color.r - color.g) / delta + 4f;
                }
                hue /= 6f;
                if (hue < 0f)
                {
                    hue += 1f;
                }
            }
            h = hue;
            s = max > 0f ? delta / max : 0f;
            b = max;
            a = color.a;
        }

        // Brightness and saturation are clamped to 0..1 first, so b -= 0.5 on a dark colour gives black.
        public Color ToColor()
        {
            float sat = Math.Max(0f, Math.Min(1f, s));
            float bri = Math.Max(0f, Math.Min(1f, b));
            float hue = (h % 1f + 1f) % 1f * 6f;
            int sector = (int)Math.Floor(hue) % 6;
            float f = hue - (float)Math.Floor(hue);
            float p = bri * (1f - sat);
            float q = bri * (1f - sat * f);
            float t = bri * (1f - sat * (1f - f));
            switch (sector)
            {
                case 0: return new Color(bri, t, p, a);
                case 1: return new Color(q, bri, p, a);
                case 2: return new Color(p, bri, t, a);
                case 3: return new Color(p, q, bri, a);
                case 4: return new Color(t, p, bri, a);
                default: return new Color(bri, p, q, a);
            }
        }
    }
}
