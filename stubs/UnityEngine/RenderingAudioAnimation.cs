// Stand-in for Unity's audio, animation and particle components (AudioSource, Animator, ParticleSystem, AnimationCurve): state only, no sound or drawing. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>Length in seconds.</summary>
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    /// <summary>Sound source: Play/Pause/Stop drive isPlaying; the settings are kept.</summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_Clip;

        [SerializeField]
        private float m_Volume = 1f;

        [SerializeField]
        private float m_Pitch = 1f;

        [SerializeField]
        private bool m_Loop;

        [SerializeField]
        private bool m_PlayOnAwake = true;

        [SerializeField]
        private float m_DopplerLevel = 1f;

        [SerializeField]
        private float m_SpatialBlend;

        [SerializeField]
        private float m_MinDistance = 1f;

        [SerializeField]
        private float m_MaxDistance = 500f;

        /// <summary>
        /// Starts false even with playOnAwake set, and nothing in this stub starts playback on
        /// awake. Unity plays an assigned clip when such a source is enabled.
        /// </summary>
        [NonSerialized]
        private bool m_Playing;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        /// <summary>0..1.</summary>
        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Math.Clamp(value, 0f, 1f); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public float dopplerLevel
        {
            get { return m_DopplerLevel; }
            set { m_DopplerLevel = value; }
        }

        public float spatialBlend
        {
            get { return m_SpatialBlend; }
            set { m_SpatialBlend = value; }
        }

        public float minDistance
        {
            get { return m_MinDistance; }
            set { m_MinDistance = value; }
        }

        public float maxDistance
        {
            get { return m_MaxDistance; }
            set { m_MaxDistance = value; }
        }

        /// <summary>Playing since Play, until Pause/Stop; a disabled or inactive source does not play.</summary>
        public bool isPlaying
        {
            // Stays true until Pause or Stop, because clips never end in this stub. In Unity,
            // isPlaying turns false when a clip that does not loop finishes.
            get { return m_Playing && isActiveAndEnabled; }
        }

        /// <summary>Starts playing; ignored on a disabled source, as in Unity.</summary>
        public void Play()
        {
            if (isActiveAndEnabled)
            {
                m_Playing = true;
            }
        }

        /// <summary>Plays a clip once over whatever is playing; nothing is kept (no sound here).</summary>
        public void PlayOneShot(AudioClip clip)
        {
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }

    /// <summary>Animation state machine stand-in: parameters are stored and read back.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized]
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            // Any name is stored here. Unity only sets parameters defined in the controller and
            // warns about other names.
            m_Bools[name] = value;
        }

        /// <summary>False for a parameter never set.</summary>
        public bool GetBool(string name)
        {
            bool value;
            m_Bools.TryGetValue(name, out value);
            return value;
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>Curve through keyframes, evaluated by straight lines between them and held flat past the ends.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] m_Keys;

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys ?? new Keyframe[0];
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0f;
            }
            if (time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            for (int i = 1; i < m_Keys.Length; i++)
            {
                if (time <= m_Keys[i].time)
                {
                    Keyframe a = m_Keys[i - 1];
                    Keyframe b = m_Keys[i];
                    float span = b.time - a.time;
                    float t = span > 0f ? (time - a.time) / span : 1f;
                    // Keys are blended along a straight line in this stub. Unity interpolates by
                    // each key's tangents, which are flat for a key made from time and value, so
                    // only curves built by Linear give the same values as Unity.
                    return a.value + (b.value - a.value) * t;
                }
            }
            return m_Keys[m_Keys.Length - 1].value;
        }
    }

    /// <summary>Particle emitter stand-in: emission settings and play state only.</summary>
    public sealed class ParticleSystem : Component
    {
        /// <summary>View on the system's velocity-over-lifetime settings; writes go to the system.</summary>
        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return m_System.m_VelocityEnabled; }
                set { m_System.m_VelocityEnabled = value; }
            }

            public float yMultiplier
            {
                get { return m_System.m_VelocityYMultiplier; }
                set { m_System.m_VelocityYMultiplier = value; }
            }
        }

        [SerializeField]
        private bool m_EnableEmission = true;

        [SerializeField]
        private float m_EmissionRate = 10f;

        [SerializeField]
        private float m_StartSpeed = 5f;

        [SerializeField]
        private Color m_StartColor = Color.white;

        [SerializeField]
        private bool m_VelocityEnabled;

        [SerializeField]
        private float m_VelocityYMultiplier = 1f;

        [NonSerialized]
        private bool m_Playing = true;

        public bool enableEmission
        {
            get { return m_EnableEmission; }
            set { m_EnableEmission = value; }
        }

        /// <summary>Particles per second.</summary>
        public float emissionRate
        {
            get { return m_EmissionRate; }
            set { m_EmissionRate = value; }
        }

        public float startSpeed
        {
            get { return m_StartSpeed; }
            set { m_StartSpeed = value; }
        }

        public Color startColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        public VelocityOverLifetimeModule velocityOverLifetime
        {
            get { return new VelocityOverLifetimeModule(this); }
        }

        /// <summary>True from creation (play on awake) until Stop; Play starts it again.</summary>
        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play()
        {
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
