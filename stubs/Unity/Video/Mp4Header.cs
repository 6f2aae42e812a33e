// Stand-in detail of Unity's video decoder: reads an MP4/QuickTime (ISO-BMFF) file's boxes for
// the movie's length (moov/mvhd, or mvex/mehd when fragmented) and the video track's size
// (trak/tkhd, else its stsd sample entry) and frame count (stsz, else stts). No frame is decoded.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    internal sealed class Mp4Header
    {
        public double Length;
        public uint Width;
        public uint Height;
        public ulong FrameCount;
        public float FrameRate;
        public bool HasVideo;

        /// <summary>
        /// Reads the top-level boxes of a stream up to and including moov; mdat and the other
        /// boxes are skipped (seeking where the stream can). Throws FormatException when the
        /// stream is not a readable MP4.
        /// </summary>
        public static Mp4Header Read(Stream stream)
        {
            byte[] head = new byte[16];
            bool first = true;
            while (true)
            {
                int got = ReadFully(stream, head, 0, 8);
                if (got == 0)
                {
                    throw new FormatException(first ? "the file is empty" : "no moov box (movie header) was found");
                }
                if (got < 8)
                {
                    throw new FormatException("the file ends inside a box header");
                }
                ulong size = BigEndian32(head, 0);
                string type = Encoding.ASCII.GetString(head, 4, 4);
                if (!IsBoxType(head, 4))
                {
                    throw new FormatException(first ? "not an MP4 file (no ISO-BMFF box at its start)" : "a box has an unreadable type");
                }
                int headerSize = 8;
                if (size == 1)
                {
                    if (ReadFully(stream, head, 8, 8) < 8)
                    {
                        throw new FormatException("the file ends inside a box header");
                    }
                    size = (ulong)BigEndian32(head, 8) << 32 | BigEndian32(head, 12);
                    headerSize = 16;
                }
                if (size != 0 && size < (ulong)headerSize)
                {
                    throw new FormatException("box '" + type + "' has an invalid size");
                }
                if (first && type != "ftyp" && type != "moov" && type != "mdat" && type != "free" && type != "skip" && type != "wide" && type != "pnot")
                {
                    throw new FormatException("not an MP4 file (it starts with '" + type + "')");
                }
                first = false;

                if (type == "moov")
                {
                    if (size == 0 || size - (ulong)headerSize > 256UL * 1024 * 1024)
                    {
                        throw new FormatException("the moov box is too large");
                    }
                    byte[] moov = new byte[size - (ulong)headerSize];
                    if (ReadFully(stream, moov, 0, moov.Length) < moov.Length)
                    {
                        throw new FormatException("the file ends inside the moov box");
                    }
                    try
                    {
                        return ParseMoov(moov);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new FormatException("a box inside moov is truncated");
                    }
                    catch (ArgumentException)
                    {
                        throw new FormatException("a box inside moov is truncated");
                    }
                }
                if (size == 0)
                {
                    throw new FormatException("no moov box (movie header) was found");
                }
                Skip(stream, (long)(size - (ulong)headerSize));
            }
        }

        #region moov
        private static Mp4Header ParseMoov(byte[] moov)
        {
            Mp4Header info = new Mp4Header();
            bool haveMvhd = false;
            ulong movieTimescale = 0;
            ulong movieDuration = 0;
            ulong fragmentDuration = 0;
            foreach (Box box in Children(moov, 0, moov.Length))
            {
                if (box.Type == "mvhd")
                {
                    ReadTimescaleAndDuration(moov, box, out movieTimescale, out movieDuration);
                    haveMvhd = true;
                }
                else if (box.Type == "trak")
                {
                    ParseTrak(moov, box, info);
                }
                else if (box.Type == "mvex")
                {
                    foreach (Box m in Children(moov, box.Start, box.End))
                    {
                        if (m.Type == "mehd")
                        {
                            fragmentDuration = moov[m.Start] == 1 ? BigEndian64(moov, m.Start + 4) : BigEndian32(moov, m.Start + 4);
                        }
                    }
                }
            }
            if (!haveMvhd || movieTimescale == 0)
            {
                throw new FormatException("the movie header (mvhd) is missing");
            }
            if ((movieDuration == 0 || movieDuration == 0xFFFFFFFF) && fragmentDuration > 0)
            {
                movieDuration = fragmentDuration;
            }
            info.Length = (double)movieDuration / movieTimescale;
            return info;
        }

        private static void ParseTrak(byte[] d, Box trak, Mp4Header info)
        {
            uint tkhdWidth = 0;
            uint tkhdHeight = 0;
            string handler = null;
            ulong mediaTimescale = 0;
            ulong mediaDuration = 0;
            uint entryWidth = 0;
            uint entryHeight = 0;
            ulong stszCount = 0;
            ulong sttsCount = 0;
            foreach (Box box in Children(d, trak.Start, trak.End))
            {
                if (box.Type == "tkhd")
                {
                    int v = d[box.Start];
                    // version/flags, times, track id, reserved, duration, reserved(8), layer,
                    // group, volume, reserved, matrix(36), then width and height in 16.16.
                    int at = box.Start + 4 + (v == 1 ? 32 : 20) + 8 + 8 + 36;
                    if (at + 8 <= box.End)
                    {
                        tkhdWidth = BigEndian32(d, at) >> 16;
                        tkhdHeight = BigEndian32(d, at + 4) >> 16;
                    }
                }
                else if (box.Type == "mdia")
                {
                    foreach (Box m in Children(d, box.Start, box.End))
                    {
                        if (m.Type == "hdlr" && m.Start + 12 <= m.End)
                        {
                            handler = Encoding.ASCII.GetString(d, m.Start + 8, 4);
                        }
                        else if (m.Type == "mdhd")
                        {
                            ReadTimescaleAndDuration(d, m, out mediaTimescale, out mediaDuration);
                        }
                        else if (m.Type == "minf")
                        {
                            Box? stbl = Find(d, m, "stbl");
                            if (stbl.HasValue)
                            {
                                ParseStbl(d, stbl.Value, ref entryWidth, ref entryHeight, ref stszCount, ref sttsCount);
                            }
                        }
                    }
                }
            }
            if (handler != "vide" || info.HasVideo)
            {
                return;
            }
            info.HasVideo = true;
            info.Width = tkhdWidth > 0 ? tkhdWidth : entryWidth;
            info.Height = tkhdHeight > 0 ? tkhdHeight : entryHeight;
            info.FrameCount = stszCount > 0 ? stszCount : sttsCount;
            if (mediaTimescale > 0 && mediaDuration > 0 && info.FrameCount > 0)
            {
                info.FrameRate = (float)(info.FrameCount / ((double)mediaDuration / mediaTimescale));
            }
        }

        /// <summary>
        /// The timescale and duration of an mvhd or mdhd box, which lay them out alike: after
        /// version/flags, 64-bit times in version 1, 32-bit ones otherwise.
        /// </summary>
        private static void ReadTimescaleAndDuration(byte[] d, Box box, out ulong timescale, out ulong duration)
        {
            int at = box.Start + 4;
            if (d[box.Start] == 1)
            {
                timescale = BigEndian32(d, at + 16);
                duration = BigEndian64(d, at + 20);
            }
            else
            {
                timescale = BigEndian32(d, at + 8);
                duration = BigEndian32(d, at + 12);
            }
        }

        private static void ParseStbl(byte[] d, Box stbl, ref uint width, ref uint height, ref ulong stszCount, ref ulong sttsCount)
        {
            foreach (Box box in Children(d, stbl.Start, stbl.End))
            {
                if (box.Type == "stsd" && box.Start + 8 + 8 + 28 <= box.End)
                {
                    // version/flags, entry count, then the first sample entry: size, format,
                    // reserved(6), data reference index(2), pre-defined/reserved(16), width, height.
                    int entry = box.Start + 8;
                    width = (uint)(d[entry + 32] << 8 | d[entry + 33]);
                    height = (uint)(d[entry + 34] << 8 | d[entry + 35]);
                }
                else if (box.Type == "stsz" && box.Start + 12 <= box.End)
                {
                    stszCount = BigEndian32(d, box.Start + 8);
                }
                else if (box.Type == "stts" && box.Start + 8 <= box.End)
                {
                    uint entries = BigEndian32(d, box.Start + 4);
                    int at = box.Start + 8;
                    for (uint i = 0; i < entries && at + 8 <= box.End; i++, at += 8)
                    {
                        sttsCount += BigEndian32(d, at);
                    }
                }
            }
        }
        #endregion

        #region Boxes in memory
        private struct Box
        {
            public string Type;
            public int Start; // first byte of the payload
            public int End;   // one past the last byte
        }

        private static System.Collections.Generic.IEnumerable<Box> Children(byte[] d, int start, int end)
        {
            int pos = start;
            while (pos + 8 <= end)
            {
                ulong size = BigEndian32(d, pos);
                int header = 8;
                if (size == 1)
                {
                    if (pos + 16 > end)
                    {
                        yield break;
                    }
                    size = BigEndian64(d, pos + 8);
                    header = 16;
                }
                else if (size == 0)
                {
                    size = (ulong)(end - pos);
                }
                if (size < (ulong)header || (ulong)pos + size > (ulong)end)
                {
                    throw new FormatException("box '" + Encoding.ASCII.GetString(d, pos + 4, 4) + "' overruns its parent");
                }
                yield return new Box { Type = Encoding.ASCII.GetString(d, pos + 4, 4), Start = pos + header, End = pos + (int)size };
                pos += (int)size;
            }
        }

        private static Box? Find(byte[] d, Box parent, string type)
        {
            foreach (Box b in Children(d, parent.Start, parent.End))
            {
                if (b.Type == type)
                {
                    return b;
                }
            }
            return null;
        }
        #endregion

        #region Stream helpers
        private static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, offset + total, count - total);
                if (read <= 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }

        private static void Skip(Stream stream, long count)
        {
            if (stream.CanSeek)
            {
                if (stream.Position + count > stream.Length)
                {
                    throw new FormatException("no moov box (movie header) was found; the file ends inside a box");
                }
                stream.Seek(count, SeekOrigin.Current);
                return;
            }
            byte[] scrap = new byte[81920];
            while (count > 0)
            {
                int read = stream.Read(scrap, 0, (int)Math.Min(scrap.Length, count));
                if (read <= 0)
                {
                    throw new FormatException("no moov box (movie header) was found; the file ends inside a box");
                }
                count -= read;
            }
        }

        private static bool IsBoxType(byte[] d, int at)
        {
            for (int i = at; i < at + 4; i++)
            {
                if (d[i] < 0x20 || d[i] > 0x7E)
                {
                    return false;
                }
            }
            return true;
        }

        private static uint BigEndian32(byte[] d, int at)
        {
            return (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);
        }

        private static ulong BigEndian64(byte[] d, int at)
        {
            return (ulong)BigEndian32(d, at) << 32 | BigEndian32(d, at + 4);
        }
        #endregion
    }
}
