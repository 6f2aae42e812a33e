// Stand-in for Unity's AudioSource: plays by the clock, with no sound. A one-shot plays from the
// Time.time it started until its length has passed. AudioSource.Playing tells the start what is
// sounding now.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioSource : MonoBehaviour
    {
        #region Fields
        /// <summary>A clip being played: its start on the clock.</summary>
        private sealed class Voice
        {
            public AudioClip Clip;
            public float Start;
        }

        [NonSerialized] private readonly List<Voice> mOneShots = new List<Voice>();

        private static readonly List<AudioSource> sSounding = new List<AudioSource>();
        #endregion

        #region Playback
        /// <summary>True while a one-shot sounds.</summary>
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    return false;
                }
                return mOneShots.Any(IsSounding);
            }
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
            mOneShots.Add(new Voice { Clip = clip, Start = Time.time });
            Started(clip);
        }

        public void Stop()
        {
            mOneShots.Clear();
            sSounding.Remove(this);
        }
        #endregion

        #region Lifecycle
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
        /// What sounds now: each source and the name of each clip it plays (its one-shots), in the
        /// order they started.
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

        private float Elapsed(Voice v)
        {
            return Time.time - v.Start;
        }

        private bool IsSounding(Voice v)
        {
            if (v.Clip == null)
            {
                return false;
            }
            return Elapsed(v) < v.Clip.length;
        }
        #endregion
    }
}
