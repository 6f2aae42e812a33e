// Stand-in for Unity's AudioSource: plays by the clock, with no sound. A clip (or one-shot) plays
// from the Time.time it started until its length has passed (forever when looping); pausing
// freezes its position. AudioSource.Playing tells the start what is sounding now and
// AudioSource.History what was started.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioSource : MonoBehaviour
    {
        #region Fields
        [SerializeField] private AudioClip mClip;
        [SerializeField] private float mPitch = 1f;
        [SerializeField] private bool mLoop;
        [SerializeField] private bool mPlayOnAwake = true;

        /// <summary>A clip being played: its start on the clock and, while paused, its position.</summary>
        private sealed class Voice
        {
            public AudioClip Clip;
            public float Start;
            public float Volume;
            public bool Loop;
            public bool OneShot;
        }

        [NonSerialized] private Voice mMain;
        [NonSerialized] private readonly List<Voice> mOneShots = new List<Voice>();
        [NonSerialized] private bool mPaused;
        [NonSerialized] private float mPausedAt;

        private static readonly List<AudioSource> sSounding = new List<AudioSource>();
        private static readonly List<(float time, AudioSource source, string clip)> sHistory = new List<(float, AudioSource, string)>();

        #endregion
        #region Inspector properties
        #endregion

        #region Playback
        /// <summary>True while the clip or a one-shot sounds (not while paused).</summary>
        public bool isPlaying
        {
            get
            {
                if (mPaused || !isActiveAndEnabled)
                {
                    return false;
                }
                return (mMain != null && IsSounding(mMain)) || mOneShots.Any(IsSounding);
            }
        }

        public void Play()
        {
            if (!CanPlay())
            {
                return;
            }
            mPaused = false;
            if (mClip == null)
            {
                mMain = null;
                return;
            }
            mMain = new Voice { Clip = mClip, Start = Time.time, Volume = 1f, Loop = mLoop };
            Started(mClip);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!CanPlay())
            {
                return;
            }
            mOneShots.RemoveAll(v => !IsSounding(v));
            mOneShots.Add(new Voice { Clip = clip, Start = Now(), Volume = volumeScale, OneShot = true });
            Started(clip);
        }

        public void Stop()
        {
            mMain = null;
            mOneShots.Clear();
            mPaused = false;
            sSounding.Remove(this);
        }
        #endregion

        #region Lifecycle
        private void OnEnable()
        {
            if (mPlayOnAwake && mClip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void OnDestroy()
        {
            Stop();
        }
        #endregion

        #region Record of what plays
        /// <summary>
        /// What sounds now: each source and the name of each clip it plays (the clip and its
        /// one-shots), in the order they started.
        /// </summary>
        public static IReadOnlyList<(AudioSource source, string clip)> Playing
        {
            get
            {
                List<(AudioSource, string)> playing = new List<(AudioSource, string)>();
                foreach (AudioSource s in sSounding.ToList())
                {
                    if (s == null || !s.isPlaying)
                    {
                        continue;
                    }
                    if (s.mMain != null && s.IsSounding(s.mMain))
                    {
                        playing.Add((s, s.mMain.Clip.name));
                    }
                    foreach (Voice v in s.mOneShots.Where(s.IsSounding))
                    {
                        playing.Add((s, v.Clip.name));
                    }
                }
                return playing;
            }
        }

        private void Started(AudioClip clip)
        {
            if (!sSounding.Contains(this))
            {
                sSounding.Add(this);
            }
            sHistory.Add((Time.time, this, clip.name));
        }
        #endregion

        #region Clock
        private bool CanPlay()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return false;
            }
            return true;
        }

        private float Now()
        {
            return mPaused ? mPausedAt : Time.time;
        }

        private float Elapsed(Voice v)
        {
            return (Now() - v.Start) * Math.Max(mPitch, 0f);
        }

        private bool IsSounding(Voice v)
        {
            if (v.Clip == null)
            {
                return false;
            }
            if (v.Loop && !v.OneShot)
            {
                return true;
            }
            return Elapsed(v) < v.Clip.length;
        }
        #endregion
    }
}
