/*
 * Loads a font blob, lets each character's glyphs be redrawn with a chosen system font, and writes
 * the blob back in the same layout. The constructor reads a character count and two code bytes per
 * character. For each of three glyph sizes it then reads a fixed block followed by one glyph per
 * character, and Save writes these pieces in the same order. Glyphs are 4-bit gray, two pixels per
 * byte. ReBuild renders each character's RenderID at 20, 24 and 64 pixels through FontGen and
 * reports progress through Md, while the GetF methods decode stored glyphs back to bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.VisualBasic;
namespace SAN12TEXMOD
{
    class S12FONT
    {
        /// <summary>
        /// Per-character record: jpid is the raw code value, unid the decoded character, and
        /// RenderID the character drawn when rebuilding. f20, f24 and f64 hold 200, 288 and 2048
        /// bytes of packed glyph data.
        /// </summary>
        private struct FONTDATA
        {
            public char jpid;
            public char unid;
            public char RenderID;
            public byte[] f20;
            public byte[] f24;
            public byte[] f64;
        }
        private const int SCnum=186;
        /// <summary>
        /// Fixed blocks that are read before each glyph run and written back untouched. Their sizes
        /// of 18600, 26784 and 190464 bytes are each exactly 93 glyphs of 20x20, 24x24 and 64x64 at
        /// half a byte per pixel.
        /// </summary>
        private byte[] sf10;
        private byte[] sf12;
        private byte[] sf32;
        private FONTDATA[] fdat;
        /// <summary>
        /// Raw code bytes, kept so Save writes them back unchanged.
        /// </summary>
        private byte[] chbyts;
        /// <summary>
        /// ReBuild takes its face and style from this font, so it must be set before ReBuild is
        /// called.
        /// </summary>
        public System.Drawing.Font buifnt;
        private VbStrConv vbcon;
        private FontGen.BuildeFont buif;
        private List<char> hsmul;
        public delegate void MyDelegate(int pos);
        /// <summary>
        /// Progress callback called once per rebuilt glyph without a null check, so it must be
        /// assigned before ReBuild.
        /// </summary>
        public MyDelegate Md;

        public S12FONT(byte[] sfdat, byte[] table, VbStrConv conv)
        {
            vbcon = conv;
            buif = new FontGen.BuildeFont();
            Encoding codepages = Encoding.GetEncoding("SHIFT-JIS");
            BinaryReader br = new BinaryReader(new MemoryStream(sfdat));
            int filenum = br.ReadInt32();
            fdat=new FONTDATA[filenum];
            chbyts = br.ReadBytes(filenum * 2);
            byte[] bytelist = new byte[2];
            TRANSER transer=new TRANSER(table);
            hsmul = new List<char>();
            for (int i = 0; i < filenum; i++)
            {
                // bytelist holds the two stored bytes in reverse order, so stored 0x9F 0x88
                // becomes 0x88 0x9F. BitConverter reads that pair as jpid 0x9F88 on little-endian
                // hosts, and Shift-JIS decodes the same reversed pair into unid.
                bytelist[1] = chbyts[i * 2];
                bytelist[0] = chbyts[i * 2 + 1];
                fdat[i].jpid = (char)BitConverter.ToUInt16(bytelist, 0);
                fdat[i].unid =codepages.GetChars(bytelist,0,2)[0];
                // RenderID is unid passed through the table's inverse map, which is identity where
                // the table has no entry, and then optionally through StrConv; it is used only for
                // rendering.
                fdat[i].RenderID =(char)transer.TrsInv(fdat[i].unid);
                if(vbcon!=VbStrConv.None)
                    fdat[i].RenderID=Strings.StrConv(fdat[i].RenderID.ToString(),vbcon)[0];
            }

            // Reading is strictly sequential. ReadBytes returns fewer bytes at the end of data
            // rather than failing.
            sf10 = br.ReadBytes(18600);
            for (int i = 0; i < filenum; i++)
            {
                fdat[i].f20 = br.ReadBytes(200);
            }
            sf12 = br.ReadBytes(26784);
            for (int i = 0; i < filenum; i++)
            {
                fdat[i].f24 = br.ReadBytes(288);
            }
            sf32 = br.ReadBytes(190464);
            for (int i = 0; i < filenum; i++)
            {
                fdat[i].f64 = br.ReadBytes(2048);
            }
            br.Close();
        }

        public void Save(string sname)
        {
            // Writes the same sequence the constructor read, so a loaded and saved blob keeps its
            // layout and only rebuilt glyphs differ.
            BinaryWriter bw = new BinaryWriter(File.Create(sname));
            bw.Write(fdat.Length);
            bw.Write(chbyts);
            bw.Write(sf10);
            for (int i = 0; i < fdat.Length; i++) bw.Write(fdat[i].f20);
            bw.Write(sf12);
            for (int i = 0; i < fdat.Length; i++) bw.Write(fdat[i].f24);
            bw.Write(sf32); 
            for (int i = 0; i < fdat.Length; i++) bw.Write(fdat[i].f64);
            bw.Flush();
            bw.Close();
        }
        public void ReBuild()
        {
            // phase runs across all three passes, from 0 to 3*count-1, so Md can drive a single
            // progress range.
            int phase=0;
            // Each pass loads that size's config, keeps its font size, and swaps in buifnt's face
            // and style before rendering.
            buif.LoadConfig(SAN12TEXMOD.Properties.Resources.san20);
            FontGen.FontPRAMS ptx = buif.FontPrams;
            ptx.font = new System.Drawing.Font(buifnt.Name, ptx.font.Size, buifnt.Style);
            buif.updata(ptx);
            for (int i = 0; i < fdat.Length; i++,phase++)
            {
                fdat[i].f20 = GetDataFromBitmap(buif.BuildeNWChar(fdat[i].RenderID.ToString()));
                Md(phase);
            }

            buif.LoadConfig(SAN12TEXMOD.Properties.Resources.san24);
            ptx = buif.FontPrams;
            ptx.font = new System.Drawing.Font(buifnt.Name, ptx.font.Size, buifnt.Style);
            buif.updata(ptx);

            for (int i = 0; i < fdat.Length; i++, phase++)
            {
                fdat[i].f24 = GetDataFromBitmap(buif.BuildeNWChar(fdat[i].RenderID.ToString()));
                Md(phase);
            }

            buif.LoadConfig(SAN12TEXMOD.Properties.Resources.san64);
            ptx = buif.FontPrams;
            ptx.font = new System.Drawing.Font(buifnt.Name, ptx.font.Size, buifnt.Style);
            buif.updata(ptx);

            for (int i = 0; i < fdat.Length; i++, phase++)
            {
                fdat[i].f64 = GetDataFromBitmap(buif.BuildeNWChar(fdat[i].RenderID.ToString()));
                Md(phase);
            }

        }

        private byte[] GetDataFromBitmap(System.Drawing.Bitmap bm)
        {
            // The output length is w*h/2, so a 20x20 bitmap gives the 200 bytes that f20 holds.
            byte[] datax=new byte[bm.Width*bm.Height/2];
            for (int y = 0; y < bm.Height; y++)
            {
                for (int x = 0; x < bm.Width / 2; x++)
                {
                    // Only the top 4 bits of green are kept, with the odd-x pixel in the high
                    // nibble and the even-x pixel in the low. Green 0xA7 at x=0 and 0x3C at x=1
                    // pack to 0x3A.
                    System.Drawing.Color p = bm.GetPixel(x * 2 + 1, y);
                    int dat = p.G & 0xF0;
                    p = bm.GetPixel(x*2,y);
                    dat |= ((p.G & 0xF0)>>4 );
                    datax[y * bm.Width / 2 + x] = (byte)dat;
                }
            }
            return datax;
        }




        private System.Drawing.Bitmap GetBMP(byte[] data,int w,int h)
        {
            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(w, h);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w / 2; x++)
                {
                    int dat = data[y * w / 2 + x];
                    // Reverses GetDataFromBitmap, so byte 0x3A gives gray 0x30 at x=1 and 0xA0 at
                    // x=0. Restored levels are multiples of 16 up to 240.
                    int gray=dat & 0xF0;
                    bm.SetPixel(x * 2 + 1, y, System.Drawing.Color.FromArgb(255,gray, gray, gray));
                    gray=(dat<<4) & 0xF0;
                    bm.SetPixel(x * 2, y, System.Drawing.Color.FromArgb(255, gray, gray, gray));
                }
            }
            return bm;
        }

        public string[] GetCharList()
        {
            // Lists the decoded characters rather than the RenderID values used for drawing; index
            // i matches the GetF methods.
            string[] res=new string[fdat.Length];
            for (int i = 0; i < fdat.Length; i++)
                res[i] = fdat[i].unid.ToString();
            return res;
        }

        public System.Drawing.Bitmap GetF20(int i)
        {
            return GetBMP(fdat[i].f20, 20, 20);
        }

        public System.Drawing.Bitmap GetF24(int i)
        {
            return GetBMP(fdat[i].f24, 24, 24);
        }

        public System.Drawing.Bitmap GetF64(int i)
        {
            return GetBMP(fdat[i].f64, 64, 64);
        }
    } 
}
