/*
 * Holds a two-way character substitution table loaded from text, where each mapping line is
 * exactly three characters and the middle one is ignored. Both lookup arrays start as identity
 * over all 65536 UTF-16 code units, so unmapped characters pass through unchanged. Trs and the
 * Trans2Str methods map a line's third character to its first, and TrsInv and Trans2StrInv map
 * first to third.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
namespace SAN12TEXMOD
{
    class TRANSER
    {
        /// <summary>
        /// charid maps third to first and invcharid maps first to third; both are indexed directly
        /// by a UTF-16 code unit.
        /// </summary>
        private ushort[] charid;
        private ushort[] invcharid;
        public Encoding e;

        public TRANSER(string transfile)
        {
            e = Encoding.GetEncoding("SHIFT-JIS");
            charid = new ushort[65536];
            invcharid = new ushort[65536];
            for (int i = 0; i < 0x10000; i++)
                charid[i] = (ushort)i;
            for (int i = 0; i < 0x10000; i++)
                invcharid[i] = (ushort)i;
            // A missing file leaves both tables as identity.
            if (File.Exists(transfile))
            {
                string[] buf= File.ReadAllLines(transfile);
                for (int i = 0; i < buf.Length; i++)
                {
                    // The line "A=B" sets Trs('B') = 'A' and TrsInv('A') = 'B'. A later line with
                    // the same key overwrites the earlier one, and lines of any other length are
                    // skipped.
                    if (buf[i].Length == 3)
                    {
                        charid[buf[i][2]] = buf[i][0];
                        invcharid[buf[i][0]] = buf[i][2];
                    }
                }
            }
        }

        public TRANSER(byte[] transfile)
        {
            e = Encoding.GetEncoding("SHIFT-JIS");
            charid = new ushort[65536];
            invcharid = new ushort[65536];
            for (int i = 0; i < 0x10000; i++)
                charid[i] = (ushort)i;
            for (int i = 0; i < 0x10000; i++)
                invcharid[i] = (ushort)i;
            // StreamReader decodes the bytes as UTF-8 unless a byte order mark says otherwise, and
            // then the same three-character rule applies.
            StreamReader sr = new StreamReader(new MemoryStream(transfile));
            List<string> buf = new List<string>();
            while (!sr.EndOfStream)
                buf.Add(sr.ReadLine());
            sr.Close();
                for (int i = 0; i < buf.Count; i++)
                {
                    if (buf[i].Length == 3)
                    {
                        charid[buf[i][2]] = buf[i][0];
                        invcharid[buf[i][0]] = buf[i][2];
                    }
                }
        }

        public ushort TrsInv(ushort uncode)
        {
            return invcharid[uncode];
        }
        public ushort Trs(ushort uncode)
        {
            return charid[uncode];
        }
        public string Trans2Str( string instr)
        {
            // Works per UTF-16 unit, so each half of a surrogate pair is looked up on its own.
            char[] chars = instr.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)charid[chars[i]];
            }
            return new string(chars);
        }
        public string Trans2StrNoCov(string instr)
        {
            // Applies the same charid lookup as Trans2Str.
            char[] chars = instr.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)charid[chars[i]];
            }
            return new string(chars);
        }
        public string Trans2StrInv( string instr)
        {
            char[] chars = instr.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)invcharid[chars[i]];
            }
            return new string(chars);
        }
    }
}
