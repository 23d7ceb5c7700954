// Stand-in for the Unity engine: audio. A clip keeps its length, channels and frequency and reads
// its samples through its callbacks; playback is silent but keeps time frame by frame.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        private PCMReaderCallback reader;
        private PCMSetPositionCallback setPosition;

        private AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
            PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                reader = pcmreadercallback,
                setPosition = pcmsetpositioncallback,
            };
        }

        /// <summary>
        /// Fills data with interleaved samples from offsetSamples on, through the clip's reader.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (reader == null) return false;
            setPosition?.Invoke(offsetSamples);
            reader(data);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour, IFrameTicker
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        private bool paused;
        private bool playedOnAwake;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public float time { get; set; }

        /// <summary>
        /// Starts the clip from the beginning, or resumes it where Pause left it.
        /// </summary>
        public void Play()
        {
            if (m_Clip == null) return;
            if (!paused) time = 0f;
            paused = false;
            isPlaying = true;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            paused = true;
        }

        public void Stop()
        {
            isPlaying = false;
            paused = false;
            time = 0f;
        }

        internal override void OnAdded() => EngineLoop.Register(this);

        internal override void OnRemoved()
        {
            base.OnRemoved();
            EngineLoop.Unregister(this);
        }

        internal override void OnTurnedOn()
        {
            if (m_PlayOnAwake && !playedOnAwake && m_Clip != null) Play();
            playedOnAwake = true;
        }

        void IFrameTicker.Tick(float deltaTime)
        {
            if (!isPlaying || !isActiveAndEnabled || m_Clip == null) return;
            // Play time grows with the scaled frame time, so Time.timeScale speeds, slows or halts
            // it, unlike Unity, whose audio playback does not follow timeScale.
            time += deltaTime * pitch;
            if (time < m_Clip.length) return;
            if (m_Loop && m_Clip.length > 0f)
            {
                time %= m_Clip.length;
            }
            else
            {
                Stop();
            }
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
