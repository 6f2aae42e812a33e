// Stand-in detail of Unity's audio import: reads the channels, frequency and sample count of a
// WAV (RIFF chunks), MP3 (ID3 tag, Xing/Info/VBRI header or a walk over the frame headers) or Ogg
// Vorbis (identification header and last granule position) file.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Reads only the channel count, frequency and sample count from a file's bytes: WAV is chosen
    /// by its RIFF/WAVE tags, Ogg Vorbis by its OggS tag, and anything else is tried as MP3. WAV
    /// walks the RIFF chunks, MP3 uses an ID3 skip, a Xing/Info or VBRI frame count or a walk over
    /// the frame headers, and Ogg uses the identification header and the last granule position.
    /// Unlike Unity, which hands the file to its FMOD-based audio engine, no audio is decoded, so
    /// the clip's length comes from these header values alone.
    /// </summary>
    internal struct AudioHeader
    {
        public int Channels;
        public int Frequency;
        public long Samples;

        public static bool TryRead(byte[] data, out AudioHeader header)
        {
            header = default(AudioHeader);
            if (data.Length < 12)
            {
                return false;
            }
            if (Tag(data, 0) == "RIFF" && Tag(data, 8) == "WAVE")
            {
                return TryReadWav(data, out header);
            }
            if (Tag(data, 0) == "OggS")
            {
                return TryReadOgg(data, out header);
            }
            // Formats that Unity can also load, such as AIFF, are not recognised here: they fall
            // through to the MP3 reader, which gives false unless it finds matching MP3 frame
            // headers in the first 64 KiB after any ID3 tags.
            return TryReadMp3(data, out header);
        }

        #region WAV
        private static bool TryReadWav(byte[] data, out AudioHeader header)
        {
            header = new AudioHeader();
            int blockAlign = 0;
            bool haveFormat = false;
            int pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = Tag(data, pos);
                long size = BitConverter.ToUInt32(data, pos + 4);
                int body = pos + 8;
                if (id == "fmt " && body + 16 <= data.Length)
                {
                    header.Channels = BitConverter.ToUInt16(data, body + 2);
                    header.Frequency = (int)BitConverter.ToUInt32(data, body + 4);
                    blockAlign = BitConverter.ToUInt16(data, body + 12);
                    int bits = BitConverter.ToUInt16(data, body + 14);
                    if (blockAlign == 0)
                    {
                        blockAlign = header.Channels * ((bits + 7) / 8);
                    }
                    haveFormat = true;
                }
                else if (id == "data")
                {
                    if (!haveFormat || blockAlign <= 0 || header.Frequency <= 0 || header.Channels <= 0)
                    {
                        return false;
                    }
                    // A streamed WAV leaves the size at 0 or 0xFFFFFFFF: the data runs to the end.
                    long available = data.Length - body;
                    if (size == 0 || size == 0xFFFFFFFF || size > available)
                    {
                        size = available;
                    }
                    header.Samples = size / blockAlign;
                    return true;
                }
                pos = (int)Math.Min(int.MaxValue, body + size + (size & 1));
            }
            return false;
        }
        #endregion

        #region MP3
        private static readonly int[,] sBitrates =
        {
            // MPEG1 L1, L2, L3, MPEG2/2.5 L1, L2/L3 (kbit/s), by bitrate index
            { 0, 0, 0, 0, 0 },
            { 32, 32, 32, 32, 8 },
            { 64, 48, 40, 48, 16 },
            { 96, 56, 48, 56, 24 },
            { 128, 64, 56, 64, 32 },
            { 160, 80, 64, 80, 40 },
            { 192, 96, 80, 96, 48 },
            { 224, 112, 96, 112, 56 },
            { 256, 128, 112, 128, 64 },
            { 288, 160, 128, 144, 80 },
            { 320, 192, 160, 160, 96 },
            { 352, 224, 192, 176, 112 },
            { 384, 256, 224, 192, 128 },
            { 416, 320, 256, 224, 144 },
            { 448, 384, 320, 256, 160 },
        };

        private static readonly int[] sRates = { 44100, 48000, 32000 };

        private struct Frame
        {
            public int Length;
            public int SamplesPerFrame;
            public int Frequency;
            public int Channels;
            public int Version; // 3 = MPEG1, 2 = MPEG2, 0 = MPEG2.5
        }

        private static bool TryFrame(byte[] d, int pos, out Frame frame)
        {
            frame = default(Frame);
            if (pos + 4 > d.Length || d[pos] != 0xFF || (d[pos + 1] & 0xE0) != 0xE0)
            {
                return false;
            }
            int version = (d[pos + 1] >> 3) & 3;
            int layerBits = (d[pos + 1] >> 1) & 3;
            int bitrateIndex = (d[pos + 2] >> 4) & 15;
            int rateIndex = (d[pos + 2] >> 2) & 3;
            int padding = (d[pos + 2] >> 1) & 1;
            int mode = (d[pos + 3] >> 6) & 3;
            if (version == 1 || layerBits == 0 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3)
            {
                return false;
            }
            int layer = 4 - layerBits;
            int rate = sRates[rateIndex];
            if (version == 2)
            {
                rate /= 2;
            }
            else if (version == 0)
            {
                rate /= 4;
            }
            int column = version == 3 ? layer - 1 : (layer == 1 ? 3 : 4);
            int bitrate = sBitrates[bitrateIndex, column] * 1000;
            frame.Version = version;
            frame.Frequency = rate;
            frame.Channels = mode == 3 ? 1 : 2;
            if (layer == 1)
            {
                frame.SamplesPerFrame = 384;
                frame.Length = (12 * bitrate / rate + padding) * 4;
            }
            else if (layer == 2 || version == 3)
            {
                frame.SamplesPerFrame = 1152;
                frame.Length = 144 * bitrate / rate + padding;
            }
            else
            {
                frame.SamplesPerFrame = 576;
                frame.Length = 72 * bitrate / rate + padding;
            }
            return frame.Length >= 4;
        }

        private static bool TryReadMp3(byte[] d, out AudioHeader header)
        {
            header = new AudioHeader();
            int pos = 0;
            // ID3v2 tags (there may be several) precede the audio: 10-byte header, sync-safe size.
            while (pos + 10 <= d.Length && d[pos] == 'I' && d[pos + 1] == 'D' && d[pos + 2] == '3')
            {
                int size = (d[pos + 6] & 0x7F) << 21 | (d[pos + 7] & 0x7F) << 14 | (d[pos + 8] & 0x7F) << 7 | (d[pos + 9] & 0x7F);
                bool footer = (d[pos + 5] & 0x10) != 0;
                pos += 10 + size + (footer ? 10 : 0);
            }

            // The first frame is one whose successor is also a frame (or which ends the file).
            Frame first = default(Frame);
            int start = -1;
            for (int p = pos; p + 4 <= d.Length && p < pos + 64 * 1024; p++)
            {
                Frame f;
                if (TryFrame(d, p, out f))
                {
                    Frame next;
                    int after = p + f.Length;
                    if (after >= d.Length || (TryFrame(d, after, out next) && next.Frequency == f.Frequency))
                    {
                        first = f;
                        start = p;
                        break;
                    }
                }
            }
            if (start < 0)
            {
                return false;
            }
            header.Frequency = first.Frequency;
            header.Channels = first.Channels;

            // A Xing/Info or VBRI header in the first frame gives the frame count directly.
            long frames = XingFrames(d, start, first);
            if (frames < 0)
            {
                frames = VbriFrames(d, start);
            }
            if (frames >= 0)
            {
                header.Samples = frames * first.SamplesPerFrame;
                return true;
            }

            // Otherwise, count the frames.
            long samples = 0;
            int at = start;
            while (at + 4 <= d.Length)
            {
                Frame f;
                if (!TryFrame(d, at, out f) || f.Frequency != first.Frequency)
                {
                    break;
                }
                samples += f.SamplesPerFrame;
                at += f.Length;
            }
            header.Samples = samples;
            return samples > 0;
        }

        private static long XingFrames(byte[] d, int start, Frame f)
        {
            int sideInfo;
            if (f.Version == 3)
            {
                sideInfo = f.Channels == 1 ? 17 : 32;
            }
            else
            {
                sideInfo = f.Channels == 1 ? 9 : 17;
            }
            int at = start + 4 + sideInfo;
            if (at + 12 > d.Length)
            {
                return -1;
            }
            string tag = Tag(d, at);
            if (tag != "Xing" && tag != "Info")
            {
                return -1;
            }
            int flags = BigEndian32(d, at + 4);
            if ((flags & 1) == 0)
            {
                return -1;
            }
            return (uint)BigEndian32(d, at + 8);
        }

        private static long VbriFrames(byte[] d, int start)
        {
            int at = start + 4 + 32;
            if (at + 18 > d.Length || Tag(d, at) != "VBRI")
            {
                return -1;
            }
            return (uint)BigEndian32(d, at + 14);
        }
        #endregion

        #region Ogg Vorbis
        private static bool TryReadOgg(byte[] d, out AudioHeader header)
        {
            header = new AudioHeader();
            // First page: 27-byte header, segment table, then the identification packet.
            if (d.Length < 28)
            {
                return false;
            }
            int segments = d[26];
            int packet = 27 + segments;
            if (packet + 16 > d.Length || d[packet] != 1 || Encoding.ASCII.GetString(d, packet + 1, 6) != "vorbis")
            {
                return false;
            }
            header.Channels = d[packet + 11];
            header.Frequency = (int)BitConverter.ToUInt32(d, packet + 12);
            // The granule position of the last page is the number of samples.
            for (int p = d.Length - 27; p >= 0; p--)
            {
                if (d[p] == 'O' && d[p + 1] == 'g' && d[p + 2] == 'g' && d[p + 3] == 'S')
                {
                    long granule = BitConverter.ToInt64(d, p + 6);
                    if (granule >= 0)
                    {
                        header.Samples = granule;
                        break;
                    }
                }
            }
            return header.Channels > 0 && header.Frequency > 0;
        }
        #endregion

        private static string Tag(byte[] d, int pos)
        {
            return pos + 4 <= d.Length ? Encoding.ASCII.GetString(d, pos, 4) : "";
        }

        private static int BigEndian32(byte[] d, int pos)
        {
            return d[pos] << 24 | d[pos + 1] << 16 | d[pos + 2] << 8 | d[pos + 3];
        }
    }
}
