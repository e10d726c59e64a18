// Stand-in for Unity's rendering components and assets, with no rendering at all: Renderer,
// SpriteRenderer, Sprite, Texture, Texture2D, Canvas, CanvasGroup and ParticleSystem keep their values,
// and a ParticleSystem tracks whether it plays on the simulated clock.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>With no camera culling, a renderer counts as visible while enabled on an active object.</summary>
        public bool isVisible
        {
            get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>Takes the size from PNG or JPEG bytes (no pixels are kept); false if the data is neither.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                // Walk the JPEG segments up to a start-of-frame marker, which holds height and width.
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int segmentLength = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        m_Height = (data[i + 5] << 8) | data[i + 6];
                        m_Width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + segmentLength;
                }
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>pivot is given relative to the rect (0..1) and kept in pixels, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.pixelsPerUnit = pixelsPerUnit;
            return sprite;
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Holds a constant only, whereas Unity's MinMaxCurve also has curve and random-between
        /// modes.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        /// <summary>A view on its system's emission settings, as in Unity: setting a member changes the system.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.emissionRate; }
                set { system.emissionRate = value; }
            }

            public MinMaxCurve rate
            {
                get { return rateOverTime; }
                set { rateOverTime = value; }
            }
        }

        private enum State
        {
            Unstarted,
            Playing,
            Paused,
            Stopped
        }

        private State state;
        private float playStartTime;
        private float pausedAt;
        private bool emissionEnabled = true;
        private MinMaxCurve emissionRate = new MinMaxCurve(10f);

        public bool playOnAwake = true;
        public float duration = 5f;
        public bool loop = true;
        public Color startColor = Color.white;
        public float startSize = 1f;
        public int particleCount { get; private set; }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        /// <summary>
        /// Playing: started (explicitly, or by playOnAwake from time 0) on an active object, not paused
        /// or stopped, and either looping or still inside its duration.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                bool started = state == State.Playing || (state == State.Unstarted && playOnAwake);
                // A non-looping system counts as stopped once its duration has passed. Unity keeps
                // reporting it as playing until its last particle has died.
                return started && gameObject.activeInHierarchy && (loop || Time.time - playStartTime < duration);
            }
        }


        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            ForEach(withChildren, ps =>
            {
                if (ps.state == State.Paused)
                {
                    ps.playStartTime = Time.time - ps.pausedAt;
                }
                else if (!ps.isPlaying)
                {
                    ps.playStartTime = Time.time;
                }
                ps.state = State.Playing;
            });
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            ForEach(withChildren, ps => ps.state = State.Stopped);
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            ForEach(withChildren, ps =>
            {
                ps.pausedAt = ps.isPlaying ? Time.time - ps.playStartTime : 0f;
                ps.state = State.Paused;
            });
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            ForEach(withChildren, ps => ps.particleCount = 0);
        }

        public void Emit(int count)
        {
            // particleCount changes only here and in Clear: no particles are emitted over time at
            // the emission rate and none die. In Unity, the count follows the live particles.
            particleCount += Math.Max(0, count);
        }

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(ps);
            }
        }
    }
}
