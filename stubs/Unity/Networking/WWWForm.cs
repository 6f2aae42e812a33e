// Stand-in for Unity's WWWForm and its WWWTranscoder: a urlencoded body, or multipart/form-data once
// binary data is added, encoded byte for byte as Unity does.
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
        private readonly List<string> mFileNames = new List<string>();
        private readonly List<string> mTypes = new List<string>();
        private readonly byte[] mBoundary;
        private bool mContainsFiles;

        private static readonly byte[] sDDash = Encoding.ASCII.GetBytes("--");
        private static readonly byte[] sCrlf = Encoding.ASCII.GetBytes("\r\n");
        private static readonly byte[] sContentType = Encoding.ASCII.GetBytes("Content-Type: ");
        private static readonly byte[] sDisposition = Encoding.ASCII.GetBytes("Content-disposition: form-data; name=\"");
        private static readonly byte[] sEndQuote = Encoding.ASCII.GetBytes("\"");
        private static readonly byte[] sFileName = Encoding.ASCII.GetBytes("; filename=\"");
        #endregion

        public WWWForm()
        {
            mBoundary = Networking.UnityWebRequest.GenerateBoundary();
        }

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            mFieldNames.Add(fieldName);
            mFileNames.Add(null);
            mFormData.Add(e.GetBytes(value));
            mTypes.Add("text/plain; charset=\"" + e.WebName + "\"");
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
                if (mContainsFiles)
                {
                    result["Content-Type"] = "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(mBoundary) + "\"";
                }
                else
                {
                    result["Content-Type"] = "application/x-www-form-urlencoded";
                }
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                using (MemoryStream stream = new MemoryStream(1024))
                {
                    if (mContainsFiles)
                    {
                        for (int i = 0; i < mFormData.Count; i++)
                        {
                            Write(stream, sCrlf);
                            Write(stream, sDDash);
                            Write(stream, mBoundary);
                            Write(stream, sCrlf);
                            Write(stream, sContentType);
                            Write(stream, Encoding.UTF8.GetBytes(mTypes[i]));
                            Write(stream, sCrlf);
                            Write(stream, sDisposition);
                            Write(stream, Encoding.UTF8.GetBytes(HeaderWord(mFieldNames[i])));
                            Write(stream, sEndQuote);
                            if (mFileNames[i] != null)
                            {
                                Write(stream, sFileName);
                                Write(stream, Encoding.UTF8.GetBytes(HeaderWord(mFileNames[i])));
                                Write(stream, sEndQuote);
                            }
                            Write(stream, sCrlf);
                            Write(stream, sCrlf);
                            Write(stream, mFormData[i]);
                        }
                        Write(stream, sCrlf);
                        Write(stream, sDDash);
                        Write(stream, mBoundary);
                        Write(stream, sDDash);
                        Write(stream, sCrlf);
                    }
                    else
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
                    }
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// A header word that is not plain 7-bit text is sent as an RFC 2047 quoted-printable word.
        /// </summary>
        private static string HeaderWord(string text)
        {
            if (!WWWTranscoder.SevenBitClean(text) || text.IndexOf("=?") > -1)
            {
                return "=?" + Encoding.UTF8.HeaderName + "?Q?" + WWWTranscoder.QPEncode(text) + "?=";
            }
            return text;
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    internal static class WWWTranscoder
    {
        private static readonly byte[] sLowerHex = Encoding.ASCII.GetBytes("0123456789abcdef");
        private static readonly byte[] sUpperHex = Encoding.ASCII.GetBytes("0123456789ABCDEF");
        private static readonly byte[] sDataSpace = Encoding.ASCII.GetBytes("%20");
        private static readonly byte[] sUrlForbidden = Encoding.ASCII.GetBytes("@&;:<>=?\"'/\\!#%+$,{}|^[]`");
        private static readonly byte[] sQpSpace = { (byte)'_' };
        private static readonly byte[] sQpForbidden = Encoding.ASCII.GetBytes("&;=?\"'%+_");

        public static byte[] DataEncode(byte[] input)
        {
            return Encode(input, (byte)'%', sDataSpace, sUrlForbidden, false);
        }

        public static string QPEncode(string input)
        {
            return Encoding.ASCII.GetString(Encode(Encoding.UTF8.GetBytes(input), (byte)'=', sQpSpace, sQpForbidden, true));
        }

        public static bool SevenBitClean(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return true;
            }
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b < 32 || b > 126)
                {
                    return false;
                }
            }
            return true;
        }

        private static byte[] Encode(byte[] input, byte escapeChar, byte[] space, byte[] forbidden, bool uppercase)
        {
            byte[] hex = uppercase ? sUpperHex : sLowerHex;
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
