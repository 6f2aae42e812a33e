// Stand-in for Unity's AudioClip and AudioType: a clip knows its length, sample count, frequency
// and channels, read from the file's own header (WAV, MP3, Ogg Vorbis); no sound is decoded.
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        ACC = 1,
        AIFF = 2,
        IT = 10,
        MOD = 12,
        MPEG = 13,
        OGGVORBIS = 14,
        S3M = 17,
        WAV = 20,
        XM = 21,
        XMA = 22,
        VAG = 23,
        AUDIOQUEUE = 24
    }

    public sealed class AudioClip : Object
    {
        #region Fields
        [SerializeField] private int mSamples;
        [SerializeField] private int mFrequency;
        [SerializeField] private int mChannels;
        [SerializeField] private AudioType mFormat;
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
                mChannels = header.Channels,
                mFrequency = header.Frequency,
                mFormat = header.Format,
            };
        }
    }
}
