// Stand-in for Unity's AudioClip and AudioType: a clip knows its length, sample count and frequency,
// read from the file's own header (WAV, MP3, Ogg Vorbis); no sound is decoded.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        WAV = 20,
    }

    public sealed class AudioClip : Object
    {
        #region Fields
        [SerializeField] private int mSamples;
        [SerializeField] private int mFrequency;
        #endregion

        private AudioClip()
        {
        }

        /// <summary>Length in seconds.</summary>
        public float length { get { return mFrequency > 0 ? (float)mSamples / mFrequency : 0f; } }

        /// <summary>
        /// A clip from a file's bytes, as DownloadHandlerAudioClip makes one; null (with Unity's
        /// FMOD error in the log) when the bytes are not WAV, MP3 or Ogg Vorbis.
        /// </summary>
        public static AudioClip FromBytes(string name, byte[] data, AudioType audioType = AudioType.UNKNOWN)
        {
            AudioHeader header;
            if (data == null || !AudioHeader.TryRead(data, out header))
            {
                Debug.LogError("Error: Cannot create FMOD::Sound instance for clip \"" + name
                    + "\" (FMOD error: Unsupported file or audio format. )");
                return null;
            }
            return new AudioClip
            {
                name = name ?? "",
                mSamples = (int)Math.Min(int.MaxValue, header.Samples),
                mFrequency = header.Frequency,
            };
        }
    }
}
