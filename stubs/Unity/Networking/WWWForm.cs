// Stand-in for Unity's WWWForm and its WWWTranscoder: a urlencoded body, encoded byte for byte as Unity does.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        #region Fields
        private readonly List<byte[]> mFormData = new List<byte[]>();
        private readonly List<string> mFieldNames = new List<string>();
        #endregion

        public void AddField(string fieldName, string value)
        {
            mFieldNames.Add(fieldName);
            mFormData.Add(Encoding.UTF8.GetBytes(value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                // The header is always urlencoded here, because this stub has no AddBinaryData.
                // Unity's WWWForm switches to multipart/form-data with a boundary once binary data
                // has been added.
                result["Content-Type"] = "application/x-www-form-urlencoded";
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                using (MemoryStream stream = new MemoryStream(1024))
                {
                    for (int i = 0; i < mFormData.Count; i++)
                    {
                        if (i > 0)
                        {
                            stream.WriteByte((byte)'&');
                        }
                        Write(stream, WWWTranscoder.DataEncode(Encoding.UTF8.GetBytes(mFieldNames[i])));
                        stream.WriteByte((byte)'=');
                        Write(stream, WWWTranscoder.DataEncode(mFormData[i]));
                    }
                    return stream.ToArray();
                }
            }
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    internal static class WWWTranscoder
    {
        private static readonly byte[] sLowerHex = Encoding.ASCII.GetBytes("0123456789abcdef");
        private static readonly byte[] sDataSpace = Encoding.ASCII.GetBytes("%20");
        private static readonly byte[] sUrlForbidden = Encoding.ASCII.GetBytes("@&;:<>=?\"'/\\!#%+$,{}|^[]`");

        public static byte[] DataEncode(byte[] input)
        {
            return Encode(input, (byte)'%', sDataSpace, sUrlForbidden);
        }

        private static byte[] Encode(byte[] input, byte escapeChar, byte[] space, byte[] forbidden)
        {
            byte[] hex = sLowerHex;
            using (MemoryStream stream = new MemoryStream(input.Length * 2))
            {
                foreach (byte b in input)
                {
                    if (b == 32)
                    {
                        stream.Write(space, 0, space.Length);
                    }
                    else if (b < 32 || b > 126 || System.Array.IndexOf(forbidden, b) >= 0)
                    {
                        stream.WriteByte(escapeChar);
                        stream.WriteByte(hex[b >> 4]);
                        stream.WriteByte(hex[b & 0xf]);
                    }
                    else
                    {
                        stream.WriteByte(b);
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
