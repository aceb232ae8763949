// Stand-in for Unity's audio: no sound is made. An AudioSource holds its settings and follows game time:
// after Play() it is playing for clip.length seconds (pitch-scaled; forever when loop), `time` advances
// with Time.time; PlayOneShot records the last clip played that way.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public AudioClip LastOneShot { get; private set; }

        bool playing, paused;
        float startTime, offset, pausedTime;

        float Length => clip != null ? clip.length : 0f;
        float Elapsed => offset + (Time.time - startTime) * Math.Abs(pitch);

        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null) return false;
                if (!loop && Elapsed >= Length) playing = false;
                return playing;
            }
        }

        public float time
        {
            get
            {
                if (paused) return pausedTime;
                if (!isPlaying) return 0f;
                return Length > 0 ? Elapsed % Length : 0f;
            }
            set
            {
                offset = Math.Max(0f, value); startTime = Time.time;
                if (paused) pausedTime = offset;
            }
        }

        public void Play() { playing = true; paused = false; startTime = Time.time; offset = 0f; }
        /// <summary>
        /// The delay is ignored and playback starts at once, unlike Unity, where the argument is a
        /// delay in samples at 44.1 kHz.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { Play(); startTime = Time.time + delay; }
        public void Stop() { playing = paused = false; offset = 0f; }
        public void Pause() { if (isPlaying) { pausedTime = time; paused = true; } }
        public void UnPause() { if (paused) { paused = false; offset = pausedTime; startTime = Time.time; } }
        public void PlayOneShot(AudioClip oneShot) => LastOneShot = oneShot;
        /// <summary>
        /// No sound is played and volumeScale is ignored.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale) => LastOneShot = oneShot;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
