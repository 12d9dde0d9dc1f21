/*
 * Wraps one image chunk inside a larger binary file that is read through a shared BinaryReader.
 * The constructor records where the chunk starts and how long it is, then reads its 8-byte header
 * to get a power-of-two width and height. The pixels are 32-bit ARGB and follow the header.
 * getData and GetImg return either the original bytes, re-read from the reader on each call, or a
 * replacement buffer. Replace builds that buffer from an image file, and ApplayMOD copies it from
 * a mod record. Once a chunk is replaced, ADDMOD records the buffer as a mod and WriteData emits
 * it, while Export writes the original pixels out as TGA.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using IO = System.IO;

namespace SAN12TEXMOD
{
    class GT1GIMGCHUNK : IBinCHUNK, IHasIMG
    {
        private BINCHUNKTYPE ccType;
        /// <summary>
        /// Shared reader over the whole file; INIT, getData and Export all move its position, so
        /// callers must not rely on where it is left.
        /// </summary>
        private IO.BinaryReader cr;
        /// <summary>
        /// Chunk start offset and byte length, header included; getData re-reads exactly len bytes
        /// from bpos when no replacement is held.
        /// </summary>
        private int bpos;
        private int len;
        private string key;

        public BINCHUNKTYPE ChunkType
        {
            get { return ccType; }
        }

        public string KEY
        {
            get { return key; }
        }

        private bool IsReplaced;
        /// <summary>
        /// When set, this is the complete chunk: the 8 header bytes followed by imgw*imgh*4 pixel
        /// bytes.
        /// </summary>
        private byte[] Repdata;
        private byte[] header;
        /// <summary>
        /// These are zero when a header nibble is 0 (see INIT); Replace, GetImg and Export check
        /// for this and skip work or return a placeholder.
        /// </summary>
        private int imgh, imgw;

        public GT1GIMGCHUNK(IO.BinaryReader r, int bpos, int llen, string ckey)
        {
            cr = r;
            key = ckey;
            this.bpos = bpos;
            len = llen;
            IsReplaced = false;
            ccType = BINCHUNKTYPE.IMG;
            INIT();
        }

        /// <summary>
        /// Returns n when wh is exactly 2^n for n from 0 to 15, so 256 gives 8; any other value,
        /// such as 300, gives -1.
        /// </summary>
        private int GetTrsWH(int wh)
        {
            for(int i=0;i<16;i++)
            {
                if (wh == (1 << i)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns a scaled copy and disposes the input, so callers must reassign and never touch
        /// the old bitmap again.
        /// </summary>
        private Bitmap Resize(Bitmap inbm, int nw, int nh)
        {
            Bitmap Resbm=new Bitmap(inbm, nw, nh);
            inbm.Dispose();
            return Resbm;
        }
        
        /// <summary>
        /// Builds two scaled copies, one directly and one from the source re-encoded as BMP in
        /// memory. Each pixel then takes its alpha from the direct copy and its RGB from the
        /// re-encoded copy. The source bitmap is not disposed.
        /// </summary>
        public Bitmap ResizeBMP( Bitmap bbm, int nw, int nh)
        {
            Bitmap Resbm = new Bitmap(bbm, new Size(nw, nh));
            IO.MemoryStream ms = new IO.MemoryStream();
            bbm.Save(ms, ImageFormat.Bmp);
            Bitmap img3 = new Bitmap(new Bitmap(ms), new Size(nw,nh));
            for (int y = 0; y < img3.Height; y++)
            {
                for (int x = 0; x < img3.Width; x++)
                {
                    Color p = Resbm.GetPixel(x, y);
                    p = Color.FromArgb(p.A, img3.GetPixel(x, y));
                    Resbm.SetPixel(x, y, p);
                }
            }
            return Resbm;
        }

        private void INIT()
        {
            // Byte 2 of the header packs the size exponents, with the high nibble for height and
            // the low nibble for width.
            cr.BaseStream.Position = bpos;
            header = cr.ReadBytes(8);
            int wh = header[2];
            // 2 << (n-1) equals 2^n for n 1..15, so byte 0x87 gives height 2<<7 = 256 and width
            // 2<<6 = 128. For n = 0 the shift count -1 is masked to 31, and 2<<31 overflows to 0,
            // which is the zero size the other methods guard against.
            imgh = 2 << (((wh >> 4) & 0x0F) - 1);
            imgw = 2 << ((wh & 0x0F) - 1);
        }

        public void Replace(string fname)
        {
            if ((imgh == 0) || (imgw == 0)) return;
            if (IO.File.Exists(fname))
            {
                // This is set only once Repdata holds the new pixels, and cleared again when the
                // TGA path fails.
                Bitmap bmp = null;
                // Any load failure is swallowed and leaves bmp null, which routes to the TGA
                // reader.
                try
                {
                    bmp = new Bitmap(fname);
                }
                catch { }
                if (bmp == null)
                {
                    TGAFILE TGA = new TGAFILE(fname);
                    if (TGA.imgdatas == null)
                    {
                        IsReplaced = false;
                        MessageBox.Show("没有图像被替换，格式错误");
                    }
                    else
                    {
                        // The TGA buffer is copied as-is into 32bpp ARGB memory, so it must hold
                        // at least width*height*4 bytes in that layout. At 4 bytes per pixel the
                        // stride is width*4, so one bulk copy covers every row.
                        Bitmap img = new Bitmap(TGA.imgw, TGA.imgh, PixelFormat.Format32bppArgb);
                        BitmapData bmpd = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.WriteOnly, img.PixelFormat);
                        System.Runtime.InteropServices.Marshal.Copy(TGA.imgdatas, 0, bmpd.Scan0, TGA.imgh * TGA.imgw * 4);
                        img.UnlockBits(bmpd);
                        // Mismatched sizes are scaled to the chunk's own size, because the header
                        // and buffer length are fixed by the original dimensions.
                        if ((imgh != img.Height) || (imgw != img.Width))
                            img = Resize(img, imgw, imgh);
                        bmpd = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, img.PixelFormat);
                        // The original 8-byte header comes first, so the chunk keeps its old
                        // header and length.
                        Repdata = new byte[imgw * imgh * 4 + 8];
                        Array.Copy(header, Repdata, 8);
                        System.Runtime.InteropServices.Marshal.Copy(bmpd.Scan0, Repdata, 8, imgw * imgh * 4);
                        img.UnlockBits(bmpd);
                        img.Dispose();
                        IsReplaced = true;
                    }
                }
                else
                {
                    if ((imgh != bmp.Height) || (imgw != bmp.Width))
                        bmp = Resize(bmp, imgw, imgh);
                    // Locking with Format32bppArgb converts whatever format the file loaded as
                    // into the 4-byte layout the chunk stores.
                    BitmapData bmpd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    Repdata = new byte[imgw * imgh * 4 + 8];
                    Array.Copy(header, Repdata, 8);
                    System.Runtime.InteropServices.Marshal.Copy(bmpd.Scan0, Repdata, 8, imgw * imgh * 4);
                    bmp.UnlockBits(bmpd);
                    bmp.Dispose();
                    IsReplaced = true;
                }
            }
        }

        public byte[] getData()
        {
            // Returns the replacement array itself, not a copy; otherwise it re-reads the original
            // bytes and moves the shared reader.
            if (IsReplaced) { return Repdata; }
            else { cr.BaseStream.Position = bpos; return cr.ReadBytes(len); }
        }

        public Bitmap GetImg()
        {
            // A blank 4x4 bitmap is returned when the header gives no size.
            if ((imgw == 0) || (imgh == 0))
                return new Bitmap(4, 4);
            byte[] datax = getData();
            Bitmap img = new Bitmap(imgw, imgh, PixelFormat.Format32bppArgb);
            BitmapData bmpd = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.WriteOnly, img.PixelFormat);
            // Skips the 8 header bytes; datax must hold at least 8 + imgw*imgh*4 bytes.
            System.Runtime.InteropServices.Marshal.Copy(datax, 8, bmpd.Scan0, imgh * imgw * 4);
            img.UnlockBits(bmpd);
            return img;
        }

        public void Export(string sname)
        {
            if ((imgw == 0) || (imgh == 0)) return;
            // Reads from the original stream rather than through getData, so the TGA holds the
            // file's own pixels even after a replacement.
            cr.BaseStream.Position = bpos + 8;
            TGAFILE.SaveTGA(sname, cr.ReadBytes(imgw * imgh * 4), imgw, imgh);
        }

        public void ApplayMOD(MODCHUNK lmd)
        {
            // Mods are matched by key only, and a record for another chunk is ignored.
            if (lmd.key != key) return;
            // Larger data would not fit the chunk's original space, so it is refused with a
            // message.
            if (lmd.data.Length>len)
            {
                MessageBox.Show(key + " 导入失败：文件大小不符");
                return;
            }
            else
            {
                if (lmd.data.Length < len)
                {
                    // Shorter data is applied only if the user confirms.
                    DialogResult dr= MessageBox.Show(key + " 导入失败：文件大小不符，是否强制导入？", "", MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes)
                    {
                        IsReplaced = true;
                        Repdata = (byte[])lmd.data.Clone();
                        // The size is re-derived from the mod's own header byte 2 with the same
                        // nibble rule as INIT, so GetImg uses the mod's dimensions; the header
                        // field keeps the original.
                        byte wh = Repdata[2];
                        imgh = 2 << (((wh >> 4) & 0x0F) - 1);
                        imgw = 2 << ((wh & 0x0F) - 1);
                    }
                }
                else
                {
                    IsReplaced = true;
                    Repdata = (byte[])lmd.data.Clone();
                    byte wh = Repdata[2];
                    imgh = 2 << (((wh >> 4) & 0x0F) - 1);
                    imgw = 2 << ((wh & 0x0F) - 1);
                }
            }
        }

        public void ADDMOD(List<MODCHUNK> lmds)
        {
            // Only replaced chunks produce a record. The offset is the chunk start, and the data
            // is a copy, so later changes to Repdata do not reach the list.
            if (IsReplaced)
            {
                MODCHUNK lmd;
                lmd.data = (byte[])Repdata.Clone();
                lmd.key = key;
                lmd.offset =bpos;
                lmds.Add(lmd);
            }
        }

        public void WriteData(IO.BinaryWriter w)
        {
            // Nothing is written for an unreplaced chunk; otherwise the full buffer goes at the
            // writer's current position, so the caller decides where it lands.
            if (IsReplaced) w.Write(getData());
        }
    }
}
