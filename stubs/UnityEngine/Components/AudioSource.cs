// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>Plays silently: after Play it counts as playing until its clip's length has passed (or for
    /// ever when it loops), and time is the position in the clip. Pause holds the position.</summary>
    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartedAt;
        private float m_PausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        private float Elapsed
        {
            get { return (m_Paused ? m_PausedAt : Time.unscaledTime) - m_StartedAt; }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (!loop && (clip == null || Elapsed >= clip.length)) m_Playing = false;
                return m_Playing;
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || clip == null || clip.length <= 0f) return 0f;
                return loop ? Elapsed % clip.length : Mathf.Min(Elapsed, clip.length);
            }
            set { m_StartedAt = (m_Paused ? m_PausedAt : Time.unscaledTime) - value; }
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_StartedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_Paused = true;
            m_PausedAt = Time.unscaledTime;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_StartedAt += Time.unscaledTime - m_PausedAt;
            m_Paused = false;
        }

        /// <summary>A one-shot sound does not change what the source is playing.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }
}
