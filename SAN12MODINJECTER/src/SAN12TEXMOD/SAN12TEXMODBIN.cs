/*
 * Parses a container file into a tree of chunks so that single chunks can be exported, replaced
 * from files or from a mod file, and written back in place. BINFMGR opens the file and parses a
 * LINKDAT at offset 0. Each LINKDAT reads an offset table and makes one child per non-empty entry,
 * choosing the type from the entry's first four bytes: a nested LINKDAT, a GT1GIMG holding
 * GT1GIMGCHUNK images, or a CommonCHUNK. Every chunk is keyed by its index path from LTNODE and
 * registered in one dictionary. All chunks share the manager's reader and seek it before reading.
 * Writing walks the tree, and only replaced leaves emit bytes, each at its original offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SAN12TEXMOD
{
    /// <summary>
    /// Values that GetNodeName compares with a chunk's first four bytes, read big-endian. A match
    /// names the chunk after the member; any other value is shown as hex.
    /// </summary>
    enum HEADTAG : uint
    {
        ST12 = 0x53543132,
        LZP2 = 0x4C5A5032,
        LINK = 0x4C494E4B,
        GT1G = 0x47543147,
        AIMG = 0x41494D47,
    }
    /// <summary>
    /// Offset and length of one child, with the offset relative to the start of its parent.
    /// </summary>
    struct CNODEINFO
    {
        public int offset;
        public int len;
    }
    /// <summary>
    /// The ChunkType names also serve as file extensions in the export and replace paths of
    /// LINKDAT.
    /// </summary>
    enum BINCHUNKTYPE
    {
        ST12,
        LZP2,
        LINK,
        GT1G,
        AIMG,
        IMG,
        COMMON
    }
    struct TGAFILE
    {
        public int imgw;
        public int imgh;

        /// <summary>
        /// 32-bit pixels with rows ordered top to bottom, or null when the pixel format field is
        /// not one of the accepted values.
        /// </summary>
        public byte[] imgdatas;

        /// <summary>
        /// 保存tga文件，除长宽与数据外其他参数固定为32位无压缩未倒置TGA文件格式
        /// </summary>
        public static void SaveTGA(string sname, byte[] tdata, int imgw, int imgh)
        {
            // Writes the 18-byte TGA header. The first int gives the bytes 00 00 02 00: no ID, no
            // colour map, image type 2 (uncompressed true colour). The next eight zero bytes are
            // the colour-map and origin fields.
            BinaryWriter resw = new BinaryWriter(File.Create(sname));
            resw.Write(0x00020000);//PRIMARY HEADERS
            resw.Write(0);
            resw.Write(0);
            resw.Write((UInt16)imgw);//W
            resw.Write((UInt16)imgh);//H
            // The low byte 0x20 means 32 bits per pixel. The high byte 0x28 sets 8 alpha bits plus
            // the top-left origin bit, so tdata must hold rows top to bottom at 4 bytes per pixel.
            resw.Write((UInt16)0x2820);//32BPP 0X20  高度向上 8
            resw.Write(tdata);
            resw.Flush();
            resw.Close();
        }

        /// <summary>
        /// 读取tga文件，返回值为32BPP数据
        /// </summary>
        public TGAFILE(string fname)
        {
            BinaryReader resr = new BinaryReader(new MemoryStream(File.ReadAllBytes(fname)));
            // Width and height sit at offset 12. The ushort after them holds bits per pixel in its
            // low byte and the image descriptor in its high byte.
            resr.BaseStream.Position = 0x0C;
            imgw = resr.ReadUInt16();
            imgh = resr.ReadUInt16();
            int imgfmt = resr.ReadUInt16();
            // 0x0820 means 32 bpp with a bottom-left origin, so the rows are flipped. Row i of the
            // result is copied from stored row imgh-1-i; with imgh 4, for example, the last stored
            // row becomes the first.
            if (imgfmt == 0x0820)
            {
                imgdatas = new byte[imgw * imgh * 4];
                byte[] srcData = resr.ReadBytes(imgw * imgh * 4);
                for (int i = 0; i < imgh; i++)
                {
                    int dest = (imgh - 1 - i) * imgw * 4, sour = i * imgw * 4;
                    Array.Copy(srcData, dest, imgdatas, sour, imgw * 4);
                }
            }
            else if (imgfmt == 0x2020 || imgfmt == 0x2820)
            {
                imgdatas = resr.ReadBytes(imgw * imgh * 4);
            }
            else
                imgdatas = null;
            resr.Close();
        }
    }

    /// <summary>
    /// Contract for every node in the chunk tree. Containers forward each call to their children,
    /// and leaves act on their own bytes.
    /// </summary>
    interface IBinCHUNK
    {
        byte[] getData();
        /// <summary>
        /// Writes at the writer's current position, so the caller seeks there first.
        /// </summary>
        void WriteData(BinaryWriter w);
        /// <summary>
        /// Loads replacement data from a path. Containers use only the directory part of the path.
        /// </summary>
        void Replace(string fname);
        BINCHUNKTYPE ChunkType { get; }
        string KEY { get; }

        void Export(string sname);

        /// <summary>
        /// Appends one MODCHUNK for each replaced leaf in this subtree.
        /// </summary>
        void ADDMOD(List<MODCHUNK> lmds);
        /// <summary>
        /// Offers a mod record to this chunk. Only a leaf whose KEY equals the record key takes it.
        /// </summary>
        void ApplayMOD(MODCHUNK lmd);
    }
    /// <summary>
    /// Implemented by the image chunks, so that BINFMGR.GetIMG can render a node.
    /// </summary>
    interface IHasIMG { Bitmap GetImg(); }
    /// <summary>
    /// Leaf that stands for a fixed byte range of a reader, plus an optional replacement buffer.
    /// The replacement is the only thing it ever writes back.
    /// </summary>
    class CommonCHUNK : IBinCHUNK
    {
        BINCHUNKTYPE ccType;
        private BinaryReader cr;
        private int bpos;
        private int len;
        private string key;
        private bool IsReplaced = false;
        private byte[] Repdata;

        /// <summary>
        /// True only when this chunk made its own reader from a byte array, so the finalizer closes
        /// that reader. A reader shared with the manager is left open.
        /// </summary>
        private bool allowClose = false;
        public BINCHUNKTYPE ChunkType { get { return ccType; } }
        public string KEY
        {
            get { return key; }
        }

        ~CommonCHUNK() { if (allowClose) cr.Close(); }

        /// <summary>
        /// TELINK文件调用
        /// </summary>
        public CommonCHUNK(byte[] telinkdata, string ckey)
        {
            BinaryReader ir = new BinaryReader(new MemoryStream(telinkdata));
            INIT(ir, 0, telinkdata.Length, ckey);
            allowClose = true;
        }

        public CommonCHUNK(BinaryReader r, int bpos, int llen, string ckey)
        {
            allowClose = false;
            INIT(r, bpos, llen, ckey);
        }

        public void INIT(BinaryReader r, int bpos, int llen, string ckey)
        {
            cr = r;
            key = ckey;
            this.bpos = bpos;
            len = llen;
            IsReplaced = false;
            ccType = BINCHUNKTYPE.COMMON;
        }
        /// <summary>
        /// A missing file is ignored. A file longer than the range is rejected with a message. A
        /// shorter file is accepted and, on save, overwrites only the start of the range.
        /// </summary>
        public void Replace(string fname)
        {
            if (File.Exists(fname))
            {
                IsReplaced = true;
                Repdata = File.ReadAllBytes(fname);
                if (Repdata.Length > len)
                {
                    IsReplaced = false;
                    MessageBox.Show("文件大小不符");
                }
            }
        }
        /// <summary>
        /// 在入口直接验证关键字来决定是否载入替换数据，另外载入数据大小必须一致否则不工作
        /// </summary>
        public void ApplayMOD(MODCHUNK lmd)
        {
            if (lmd.key != key) return;
            // Unlike Replace, a mod record must match the range length exactly, so importing never
            // shifts data that follows the chunk.
            if (lmd.data.Length != len)
            {
                MessageBox.Show(key + " 导入失败：文件大小不符");
                //如果失败就只报告不导入
                return;
            }
            IsReplaced = true;
            Repdata = (byte[])lmd.data.Clone();
        }
        public void ADDMOD(List<MODCHUNK> lmds)
        {
            if (IsReplaced)
            {
                MODCHUNK lmd;
                // offset records the absolute position in the bin file. ImpMod matches records by
                // key and does not read this field.
                lmd.data = (byte[])Repdata.Clone();
                lmd.key = key;
                lmd.offset = bpos;
                lmds.Add(lmd);
            }
        }

        /// <summary>
        /// Returns the replacement if there is one. Otherwise it rereads the original range from
        /// the shared reader, which moves that reader's position.
        /// </summary>
        public byte[] getData()
        {
            if (IsReplaced)
                return Repdata;
            else
            {
                cr.BaseStream.Position = bpos;
                return cr.ReadBytes(len);
            }
        }
        public void Export(string sname)
        {
            BinaryWriter cw = new BinaryWriter(File.Create(sname));
            cw.Write(getData());
            cw.Flush();
            cw.Close();
        }
        /// <summary>
        /// Writes nothing unless the chunk is replaced, so an untouched chunk keeps whatever bytes
        /// the target stream already holds.
        /// </summary>
        public void WriteData(BinaryWriter w)
        {
            if (IsReplaced)
                w.Write(getData());
        }
    }
    /// <summary>
    /// Container whose header holds a child count, a type tag and a table of offset/length pairs.
    /// Children are parsed recursively and written back at the same offsets.
    /// </summary>
    class LINKDAT : IBinCHUNK
    {
        UInt32 header;
        int fnum;
        int typetag;

        /// <summary>
        /// The rest of the header and the padding before the first child, kept as read. WriteData
        /// does not emit them.
        /// </summary>
        byte[] HeadSkip;
        byte[] Blank;

        LTNODE self;
        CNODEINFO[] cinfos;
        public IBinCHUNK[] children;

        public bool isroot = false;
        public int ChildNum { get { return fnum; } }

        BINCHUNKTYPE ccType;
        public BINCHUNKTYPE ChunkType { get { return ccType; } }

        private string key;
        public string KEY
        {
            get { return key; }
        }
        private BinaryReader cr;

        /// <summary>
        /// Runs WriteData on an empty memory stream. The result holds only the replaced leaves at
        /// their offsets, with gaps filled by zeros.
        /// </summary>
        public byte[] getData()
        {
            MemoryStream tems = new MemoryStream();
            BinaryWriter temw = new BinaryWriter(tems);
            WriteData(temw);
            temw.Flush();
            return tems.ToArray();
        }
        public void WriteDataSP(BinaryWriter w)
        {
            // The writer's current position is taken as this link's start, and each child offset
            // is added to it, so nested links resolve to absolute positions. For example, a link
            // at 0x1000 with a child offset of 0x40 writes that child at 0x1040.
            int bpos = (int)w.BaseStream.Position;
            for (int i = 0; i < fnum; i++)
            {
                w.BaseStream.Position = cinfos[i].offset + bpos;
                if (children[i] != null)
                    children[i].WriteData(w);
            }
        }
        public void WriteData(BinaryWriter w)
        {
            WriteDataSP(w);
        }

        public LINKDAT(BinaryReader r, int bpos, LTNODE tNode)
        {
            isroot = false;
            Init(r, bpos, tNode);
        }
        public void Init(BinaryReader r, int bpos, LTNODE tNode)
        {
            // The caller has already attached tNode to its parent, so GetFullKey sees the whole
            // index path. The root node has no parent.
            key = tNode.GetFullKey();
            cr = r;

            ccType = BINCHUNKTYPE.LINK;
            self = tNode;
            r.BaseStream.Position = bpos;
            header = r.ReadUInt32();
            fnum = r.ReadInt32();

            // typetag sets how much header remains: 1 leaves 4 more bytes and 0x20 leaves 20. Any
            // other value stops parsing with an exception, which BINFMGR rethrows after closing
            // the file.
            typetag = r.ReadInt32();
            if (typetag == 0x00000001)
                HeadSkip = r.ReadBytes(4);
            else if (typetag == 0x00000020)
                HeadSkip = r.ReadBytes(20);
            else throw new Exception("UnknowTag:" + typetag.ToString("X8"));
            cinfos = new CNODEINFO[fnum];
            children = new IBinCHUNK[fnum];
            int i;
            for (i = 0; i < fnum; i++)
            {
                cinfos[i].offset = r.ReadInt32();
                cinfos[i].len = r.ReadInt32();
            }
            // Reads the bytes between the end of the table and the first child. The table offset
            // is relative to bpos, while the reader position is absolute.
            Blank = r.ReadBytes(cinfos[0].offset + bpos - (int)r.BaseStream.Position);

            for (i = 0; i < fnum; i++)
            {
                // A zero-length entry leaves its child null and adds no tree node. Replace,
                // ADDMOD, Export and WriteData check for this case.
                if (cinfos[i].len == 0) continue;
                r.BaseStream.Position = cinfos[i].offset + bpos;
                // Peeks at the child's first bytes to choose its type; the reader is stepped back
                // to the child's start.
                string chunkname = GetNodeName(r, cinfos[i].len);
                // The node text is index_type, for example 3_LINK. The key is the index alone, so
                // full keys are index paths.
                LTNODE tmpnode = new LTNODE(i.ToString(), i.ToString(), chunkname);
                self.Nodes.Add(tmpnode);

                if (chunkname.StartsWith("LINK"))
                {
                    children[i] = new LINKDAT(r, cinfos[i].offset + bpos, tmpnode);
                }
                else if (chunkname.StartsWith("GT1G"))
                {
                    children[i] = new GT1GIMG(r, cinfos[i].offset + bpos, tmpnode);
                }
                else
                    children[i] = new CommonCHUNK(r, cinfos[i].offset + bpos, cinfos[i].len, tmpnode.GetFullKey());
            }
        }

        /// <summary>
        /// 作为mod根节点被调用，之后调用所有子块的ApplayMOD方法
        /// </summary>
        public void ApplayMOD(MODCHUNK lmd)
        {
            for (int i = 0; i < fnum; i++)
                children[i].ApplayMOD(lmd);
        }
        public void Replace(string fname)
        {
            // Looks in the directory of fname for one file per child, named KEY.ChunkType, for
            // example _root_0_3.COMMON. Nested containers get that same name, which only passes
            // the directory on.
            string tfin = Path.GetDirectoryName(fname);
            string tname;
            for (int i = 0; i < fnum; i++)
            {
                if (children[i] == null) continue;//空块
                tname = tfin + "\\" + children[i].KEY + "." + children[i].ChunkType;
                children[i].Replace(tname);
            }
        }
        public void ADDMOD(List<MODCHUNK> lmds)
        {
            for (int i = 0; i < fnum; i++)
            {
                if (children[i] == null) continue;//空块
                children[i].ADDMOD(lmds);
            }
        }

        public void Export(string sname)
        {
            // Every leaf of the subtree is exported flat into the directory of sname, each file
            // named after its full key.
            string tfout = Path.GetDirectoryName(sname);
            for (int i = 0; i < fnum; i++)
            {
                if (children[i] == null) continue;//空块
                children[i].Export(tfout + "\\" + children[i].KEY + "." + children[i].ChunkType);
            }
        }

        private string GetNodeName(BinaryReader r, int len)
        {
            // Reads 8 bytes and steps back 8, so the reader stays at the child's start. Only the
            // first four bytes are used.
            byte[] headbuf = r.ReadBytes(8);
            r.BaseStream.Position -= 8;
            return GetNodeName(headbuf, r, len);
        }
        private string GetNodeName(byte[] headbuf, BinaryReader r, int len)
        {
            // Unknown headers become their 8-digit hex text, for example 0x12AB34CD becomes
            // "12AB34CD".
            UInt32 nh = GetBigEndianHeader(headbuf);
            string nodename = nh.ToString("X8");

            if (System.Enum.IsDefined(typeof(HEADTAG), nh))
            {
                HEADTAG nt = (HEADTAG)nh;
                nodename = nt.ToString();
            }
            return nodename;
        }
        /// <summary>
        /// Reverses the first four bytes, so that BitConverter on a little-endian host yields the
        /// value as stored big-endian.
        /// </summary>
        public static UInt32 GetBigEndianHeader(byte[] buf)
        {
            byte[] newheader = new byte[4];
            newheader[3] = buf[0];
            newheader[2] = buf[1];
            newheader[1] = buf[2];
            newheader[0] = buf[3];
            return BitConverter.ToUInt32(newheader, 0);
        }
    }
    /// <summary>
    /// Tree node for a chunk. Text is for display, KEY is the index within the parent, and
    /// ChunkType is the name taken from the header.
    /// </summary>
    class LTNODE : TreeNode
    {
        private string key;
        public string KEY { get { return key; } }
        private string ltype;
        public string ChunkType { get { return ltype; } }

        public LTNODE(string nname, string keyName, string ctype) : base(nname + "_" + ctype)
        {
            this.key = keyName;
            this.ltype = ctype;
        }
        /// <summary>
        /// Prepends _KEY at each level while the parent is an LTNODE. With root key root, a link at
        /// index 3 and a child at 0, the key grows "" → "_0" → "_3_0" → "_root_3_0". These strings
        /// key the dictionary, export file names and mod records, so changing the scheme breaks
        /// existing mod files.
        /// </summary>
        public string GetFullKey(string curk)
        {
            curk = "_" + key + curk;
            if (Parent is LTNODE)
            {
                curk = ((LTNODE)Parent).GetFullKey(curk);
            }
            return curk;
        }
        public string GetFullKey()
        {
            return GetFullKey("");
        }
    }
    /// <summary>
    /// Owns the bin file and the reader that every chunk shares. The file stays open until Close,
    /// and any Save must come before Close.
    /// </summary>
    class BINFMGR
    {
        private string binfname;
        private LTNODE rootNode;
        private LINKDAT rootlink;
        private BinaryReader r;
        private FileStream curfs;
        /// <summary>
        /// Holds every container and leaf by full key. Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<string, IBinCHUNK> chunkdic;

        public string CurBinFile { get { return binfname; } }
        public LTNODE RootNode { get { return rootNode; } }
        public BINFMGR(string bfname)
        {
            binfname = bfname;
            chunkdic = new Dictionary<string, IBinCHUNK>();
            rootNode = new LTNODE("", "root", "ROOT");
            // The file is opened for both reading and writing, because Save writes back into this
            // same stream.
            curfs = File.Open(bfname, FileMode.Open);
            r = new BinaryReader(curfs);
            // On a parse error the file is closed before the exception passes to the caller.
            try { rootlink = new LINKDAT(r, 0, rootNode); }
            catch { curfs.Close(); throw; }
            rootlink.isroot = true;
            AddToDic(chunkdic, rootlink);
        }

        /// <summary>
        /// Mod file layout: 12 bytes not checked here, an int version that must be 1, an int count,
        /// then the records as MODCHUNK writes them. Format errors show a message and return before
        /// any record is applied.
        /// </summary>
        public void ImpMod(string fname)
        {
            BinaryReader rm = new BinaryReader(File.OpenRead(fname));
            rm.BaseStream.Position = 12;
            int vers = rm.ReadInt32();
            if (vers != 1)
            {
                rm.Close();
                MessageBox.Show("不支持此版本MOD文件");
                return;
            }
            int num = rm.ReadInt32();
            // Each record takes at least 12 bytes (key length, offset, data length), so a larger
            // count cannot fit. With 120 bytes left, for example, at most 10 records are allowed.
            if (num < 0 || num > (rm.BaseStream.Length - rm.BaseStream.Position) / 12)
            {
                rm.Close();
                MessageBox.Show("MOD文件格式错误");
                return;
            }
            MODCHUNK[] lmds = new MODCHUNK[num];
            try
            {
                // ReadCount throws InvalidDataException on a bad length, and reading past the end
                // throws EndOfStreamException. The finally block closes the file on every path.
                for (int i = 0; i < num; i++)
                    lmds[i].Read(rm);
            }
            catch (InvalidDataException)
            {
                MessageBox.Show("MOD文件格式错误");
                return;
            }
            catch (EndOfStreamException)
            {
                MessageBox.Show("MOD文件格式错误");
                return;
            }
            finally
            {
                rm.Close();
            }

            // Records are matched by key only. An unknown key is reported and skipped, and a later
            // record for the same key replaces an earlier one.
            for (int i = 0; i < num; i++)
            {
                IBinCHUNK tchunk;
                if (chunkdic.TryGetValue(lmds[i].key, out tchunk))
                    tchunk.ApplayMOD(lmds[i]);
                else
                    MessageBox.Show(lmds[i].key + " 导入失败：找不到数据块");
            }
        }

        /// <summary>
        /// Collects the replaced leaves in tree order and writes them after the header that ImpMod
        /// expects: three fixed ints it skips, version 1, then the count. Returns a report listing
        /// the keys written.
        /// </summary>
        public string SaveMod(string fname)
        {
            List<MODCHUNK> lmds = new List<MODCHUNK>();
            rootlink.ADDMOD(lmds);
            StringBuilder sr = new StringBuilder();
            sr.AppendLine("生成报告：");
            sr.AppendLine();
            BinaryWriter bmw = new BinaryWriter(File.Create(fname));
            bmw.Write(0x204D4433);
            bmw.Write(0x20444F4D);
            bmw.Write(0x4C4F4F54);
            bmw.Write(0x00000001);
            bmw.Write(lmds.Count);
            for (int i = 0; i < lmds.Count; i++)
            {
                lmds[i].Write(bmw);
                sr.AppendLine(lmds[i].key);
            }

            bmw.Flush();
            bmw.Close();
            return sr.ToString();
        }
        /// <summary>
        /// Writes the replaced chunks into the open file at their original positions and writes
        /// nothing else. Buffered bytes reach the disk when Close closes the stream.
        /// </summary>
        public void Save()
        {
            BinaryWriter w=new BinaryWriter(curfs);
            w.BaseStream.Position = 0;
            rootlink.WriteData(w);
        }

        /// <summary>
        /// Copies the whole original file to sname, then overlays the replaced chunks at the same
        /// offsets. The source file is not changed.
        /// </summary>
        public void Save(string sname)
        {
            BinaryWriter w = new BinaryWriter(File.Create(sname));
            curfs.Position = 0;
            curfs.CopyTo(w.BaseStream);
            w.BaseStream.Position = 0;
            rootlink.WriteData(w);
            w.Flush();
            w.Close();
        }

        /// <summary>
        /// Walks the tree depth first. Links and image sets recurse, and other children are added
        /// directly, so image leaves enter through their GT1GIMG.
        /// </summary>
        public void AddToDic(Dictionary<string, IBinCHUNK> cdic, LINKDAT pLink)
        {
            cdic.Add(pLink.KEY, pLink);
            int cnum = pLink.ChildNum;
            for (int i = 0; i < cnum; i++)
            {
                if (pLink.children[i] == null)
                    continue;
                if (pLink.children[i].ChunkType == BINCHUNKTYPE.LINK)
                    AddToDic(cdic, pLink.children[i] as LINKDAT);
                else if (pLink.children[i].ChunkType == BINCHUNKTYPE.GT1G)
                    AddToDic(cdic, pLink.children[i] as GT1GIMG);
                else
                    cdic.Add(pLink.children[i].KEY, pLink.children[i]);
            }
        }
        public void AddToDic(Dictionary<string, IBinCHUNK> cdic, GT1GIMG pGT1G)
        {
            cdic.Add(pGT1G.KEY, pGT1G);
            int cnum = pGT1G.ChildNum;
            for (int i = 0; i < cnum; i++)
            {
                if (pGT1G.children[i] == null)
                    continue;
                cdic.Add(pGT1G.children[i].KEY, pGT1G.children[i]);
            }
        }

        /// <summary>
        /// Suggested export name: the full key plus the type, for example _root_3_0.COMMON, or .TGA
        /// for an image leaf.
        /// </summary>
        public string GetChunkName(LTNODE tNode)
        {
            IBinCHUNK tmpCHUNK = chunkdic[tNode.GetFullKey()];
            string outname = tNode.GetFullKey() + "." + tmpCHUNK.ChunkType.ToString();
            if (tmpCHUNK.ChunkType == BINCHUNKTYPE.IMG)
                outname = tNode.GetFullKey() + ".TGA";
            return outname;
        }
        /// <summary>
        /// Only chunks that implement IHasIMG, the image sets and image leaves, give a bitmap here.
        /// </summary>
        public Bitmap GetIMG(LTNODE tNode)
        {
            IHasIMG tmpCHUNK = chunkdic[tNode.GetFullKey()] as IHasIMG;
            return tmpCHUNK.GetImg();
        }
        public void ExportFile(LTNODE tNode, string sname)
        {
            IBinCHUNK tmpCHUNK = chunkdic[tNode.GetFullKey()];
            tmpCHUNK.Export(sname);
        }
        public void ReplaceFile(LTNODE tNode, string rname)
        {
            IBinCHUNK tmpCHUNK = chunkdic[tNode.GetFullKey()];
            tmpCHUNK.Replace(rname);
        }

        public void Close()
        {
            curfs.Close();
            r.Close();
        }
    }
    /// <summary>
    /// Image container made of a header with total size, header size and an offset table, followed
    /// by image leaves. Its own header is not written back; only replaced leaves are.
    /// </summary>
    class GT1GIMG : IBinCHUNK, IHasIMG
    {
        uint header0;//"GT1G"
        uint header1;
        int fileSize;

        /// <summary>
        /// The header size. Leaf offsets in the table are counted from the end of the header.
        /// </summary>
        int defoffset;
        int fnum;
        byte[] HeadSkip;
        LTNODE self;
        CNODEINFO[] cinfos;
        public GT1GIMGCHUNK[] children;

        BINCHUNKTYPE ccType;
        public int ChildNum { get { return fnum; } }
        public BINCHUNKTYPE ChunkType { get { return ccType; } }

        private string key;
        public string KEY
        {
            get { return key; }
        }
        private BinaryReader cr;

        private bool allowClose = false;

        ~GT1GIMG() { if (allowClose) cr.Close(); }
        public byte[] getData()
        {
            MemoryStream tems = new MemoryStream();
            BinaryWriter temw = new BinaryWriter(tems);
            WriteData(temw);
            temw.Flush();
            return tems.ToArray();
        }
        public void WriteDataSP(BinaryWriter w)
        {
            int bpos = (int)w.BaseStream.Position;
            for (int i = 0; i < fnum; i++)
            {
                // Each leaf is written at this chunk's start plus the header size plus its table
                // offset, the same place Init read it from.
                w.BaseStream.Position = cinfos[i].offset + bpos + defoffset;
                children[i].WriteData(w);
            }
        }
        public void WriteData(BinaryWriter w)
        {
            WriteDataSP(w);
        }

        /// <summary>
        /// TELINK文件调用
        /// </summary>
        public GT1GIMG(byte[] telinkdata, LTNODE tNode)
        {
            BinaryReader ir = new BinaryReader(new MemoryStream(telinkdata));
            Init(ir, 0, tNode);
            allowClose = true;
        }

        public GT1GIMG(BinaryReader r, int bpos, LTNODE tNode)
        {
            allowClose = false;
            Init(r, bpos, tNode);
        }
        public void Init(BinaryReader r, int bpos, LTNODE tNode)
        {
            key = tNode.GetFullKey();
            cr = r;

            ccType = BINCHUNKTYPE.GT1G;
            self = tNode;
            r.BaseStream.Position = bpos;
            header0 = r.ReadUInt32();
            header1 = r.ReadUInt32();
            fileSize = r.ReadInt32();
            defoffset = r.ReadInt32();
            fnum = r.ReadInt32();
            // Twenty bytes are already read as five 4-byte fields. The rest of the header, up to
            // defoffset, is kept as read.
            HeadSkip = r.ReadBytes(defoffset - 20);
            cinfos = new CNODEINFO[fnum];
            children = new GT1GIMGCHUNK[fnum];
            int[] offs = new int[fnum + 1];
            for (int i = 0; i < fnum; i++)
            {
                offs[i] = r.ReadInt32();
            }
            // fileSize acts as an end marker, so each length is the next offset minus this one.
            offs[fnum] = fileSize;
            for (int i = 0; i < fnum; i++)
            {
                cinfos[i].offset = offs[i];
                cinfos[i].len = offs[i + 1] - offs[i];
            }
            // The last length is reduced by defoffset, because offsets start after the header
            // while fileSize includes it. With defoffset 32, offsets 0 and 4104 and fileSize 8232,
            // the lengths are 4104 and 8232-4104-32 = 4096.
            if (fnum > 0)
                cinfos[fnum - 1].len -= defoffset;

            for (int i = 0; i < fnum; i++)
            {
                r.BaseStream.Position = cinfos[i].offset + bpos;
                LTNODE tmpnode = new LTNODE(i.ToString(), i.ToString(), "IMG");
                self.Nodes.Add(tmpnode);
                // The leaf's absolute start is the chunk start plus the header plus the table
                // offset.
                children[i] = new GT1GIMGCHUNK(r, cinfos[i].offset + bpos + defoffset, cinfos[i].len, tmpnode.GetFullKey());
            }
        }

        /// <summary>
        /// Shows the first image, or a blank 4x4 bitmap when there are no images.
        /// </summary>
        public Bitmap GetImg()
        {
            if (fnum > 0)
                return children[0].GetImg();
            else
                return new Bitmap(4, 4);
        }
        /// <summary>
        /// Maps lower-cased file base names to paths in one directory. A name already in the map
        /// keeps its first path, so the call order in Replace decides which extension wins when
        /// names repeat.
        /// </summary>
        private void AddPthDic(Dictionary<string, string> kfdic, string opth, string sestr)
        {
            string[] tlist = Directory.GetFiles(opth, sestr, SearchOption.TopDirectoryOnly);
            for (int i = 0; i < tlist.Length; i++)
            {
                string ckey = Path.GetFileNameWithoutExtension(tlist[i]);
                if (!kfdic.ContainsKey(ckey.ToLower()))
                    kfdic.Add(ckey.ToLower(), tlist[i]);
            }
        }
        /// <summary>
        /// Looks in the directory of fname for files named after each leaf key, for example
        /// _root_2_0.png. Extensions are tried in the listed order, tga first, and key matching
        /// ignores case.
        /// </summary>
        public void Replace(string fname)
        {
            string tfin = Path.GetDirectoryName(fname);
            Dictionary<string, string> kfdic = new Dictionary<string, string>();
            AddPthDic(kfdic, tfin, "*.tga");
            AddPthDic(kfdic, tfin, "*.bmp");
            AddPthDic(kfdic, tfin, "*.png");
            AddPthDic(kfdic, tfin, "*.jpg");
            AddPthDic(kfdic, tfin, "*.gif");
            AddPthDic(kfdic, tfin, "*.tiff");
            for (int i = 0; i < fnum; i++)
                if (kfdic.ContainsKey(children[i].KEY.ToLower()))
                {
                    children[i].Replace(kfdic[children[i].KEY.ToLower()]);
                }
        }
        /// <summary>
        /// 作为mod根节点被调用，之后调用所有子块的ApplayMOD方法
        /// </summary>
        public void ApplayMOD(MODCHUNK lmd)
        {
            for (int i = 0; i < fnum; i++)
                children[i].ApplayMOD(lmd);
        }

        public void ADDMOD(List<MODCHUNK> lmds)
        {
            for (int i = 0; i < fnum; i++)
                children[i].ADDMOD(lmds);
        }
        public void Export(string sname)
        {
            string tfout = Path.GetDirectoryName(sname);
            for (int i = 0; i < fnum; i++)
            {
                children[i].Export(tfout + "\\" + children[i].KEY + ".TGA");
            }
        }
    }
    /// <summary>
    /// Image leaf made of 8 header bytes followed by width*height*4 pixel bytes. The size comes
    /// from the header, and a replacement keeps the original header and is scaled to that size.
    /// </summary>
    class GT1GIMGCHUNK : IBinCHUNK, IHasIMG
    {
        BINCHUNKTYPE ccType;
        private BinaryReader cr;
        private int bpos;
        private int len;
        private string key;
        private bool IsReplaced = false;
        private byte[] Repdata;

        private byte[] header;
        private int imgh;
        private int imgw;

        public BINCHUNKTYPE ChunkType { get { return ccType; } }
        public string KEY
        {
            get { return key; }
        }

        public GT1GIMGCHUNK(BinaryReader r, int bpos, int llen, string ckey)
        {
            cr = r;
            key = ckey;
            this.bpos = bpos;
            len = llen;
            IsReplaced = false;
            ccType = BINCHUNKTYPE.IMG;
            INIT();
        }

        private int GetTrsWH(int wh)
        {
            for (int i = 0; i < 16; i++)
                if (wh == (1 << i))
                    return i;
            return -1;
        }
        /// <summary>
        /// Returns a scaled copy and disposes the input, so callers must use only the result.
        /// </summary>
        private Bitmap Resize(Bitmap inbm, int nw, int nh)
        {
            Bitmap outbmp = new Bitmap(inbm, nw, nh);
            inbm.Dispose();
            return outbmp;
        }

        private void INIT()
        {
            cr.BaseStream.Position = bpos;
            header = cr.ReadBytes(8);
            // Each nibble n of byte 2 gives a size of 2<<(n-1), which is 2^n. For example, 0x89
            // gives a height of 256 and a width of 512. A nibble of 0 makes the shift count -1,
            // which C# masks to 31, so the size becomes 0; GetImg and Export check for that case.
            int wh = header[2];
            imgh = 2 << (((wh >> 4) & 0x0F) - 1); imgw = 2 << ((wh & 0x0F) - 1);
        }
        public void Replace(string fname)
        {
            if (File.Exists(fname))
            {
                //尝试随便开一个位图
                Bitmap bmp = null;
                try { bmp = new Bitmap(fname); }
                catch { }

                // A file that the Bitmap constructor rejects is read as TGA. When TGAFILE gives no
                // pixels, nothing is replaced.
                if (bmp == null)
                {
                    //如果读入图片出错，当其tga图像处理。
                    TGAFILE tmpt = new TGAFILE(fname);
                    if (tmpt.imgdatas == null)
                    {
                        IsReplaced = false;
                        MessageBox.Show("没有图像被替换，格式错误");
                        return;
                    }
                    Bitmap imbmp = new Bitmap(tmpt.imgw, tmpt.imgh, PixelFormat.Format32bppArgb);
                    BitmapData imdata = imbmp.LockBits(new Rectangle(0, 0, imbmp.Width, imbmp.Height),
                  ImageLockMode.WriteOnly, imbmp.PixelFormat);
                    // 32-bit TGA pixels are stored as B, G, R, A, the same byte order that
                    // Format32bppArgb uses in memory. The stride is width*4, so all rows copy in
                    // one call.
                    Marshal.Copy(tmpt.imgdatas, 0, imdata.Scan0, tmpt.imgh * tmpt.imgw * 4);
                    imbmp.UnlockBits(imdata);
                    imbmp = Resize(imbmp, imgw, imgh);
                    imdata = imbmp.LockBits(new Rectangle(0, 0, imbmp.Width, imbmp.Height),
                  ImageLockMode.ReadOnly, imbmp.PixelFormat);
                    // The result is the original 8 header bytes followed by the pixels, so the
                    // stored size fields stay unchanged.
                    Repdata = new byte[imgw * imgh * 4 + 8];
                    Array.Copy(header, Repdata, 8);
                    Marshal.Copy(imdata.Scan0, Repdata, 8, imgw * imgh * 4);
                    imbmp.UnlockBits(imdata);
                    imbmp.Dispose();
                }
                else
                {
                    //这里进行图像位图尺寸读入判断
                    if (imgh != bmp.Height || imgw != bmp.Width)
                        bmp = Resize(bmp, imgw, imgh);
                    // Locking as Format32bppArgb converts from whatever format was loaded, so any
                    // bit depth yields 4 bytes per pixel.
                    BitmapData imdata = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                      ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    Repdata = new byte[imgw * imgh * 4 + 8];
                    Array.Copy(header, Repdata, 8);
                    Marshal.Copy(imdata.Scan0, Repdata, 8, imgw * imgh * 4);
                    bmp.UnlockBits(imdata);
                    bmp.Dispose();
                }
                IsReplaced = true;
            }
        }

        public byte[] getData()
        {
            if (IsReplaced)
                return Repdata;
            else
            {
                cr.BaseStream.Position = bpos;
                return cr.ReadBytes(len);
            }
        }
        /// <summary>
        /// Uses getData, so a pending replacement is what gets shown. Pixels start after the 8
        /// header bytes.
        /// </summary>
        public Bitmap GetImg()
        {

            if (imgw == 0 || imgh == 0)
                return new Bitmap(4, 4);
            byte[] dbt = getData();
            Bitmap bmp = new Bitmap(imgw, imgh, PixelFormat.Format32bppArgb);
            BitmapData bmd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
              ImageLockMode.WriteOnly, bmp.PixelFormat);

            Marshal.Copy(dbt, 8, bmd.Scan0, imgh * imgw * 4);
            bmp.UnlockBits(bmd);

            return bmp;
        }
        /// <summary>
        /// Reads the original pixels from the file, not any pending replacement, and saves them as
        /// a top-down 32-bit TGA.
        /// </summary>
        public void Export(string sname)
        {
            if (imgw == 0 || imgh == 0)
                return;
            cr.BaseStream.Position = bpos + 8;
            byte[] dbt = cr.ReadBytes(imgw * imgh * 4);
            TGAFILE.SaveTGA(sname, dbt, imgw, imgh);
        }

        /// <summary>
        /// 在入口直接验证关键字来决定是否载入替换数据，另外载入数据大小必须一致否则不工作
        /// </summary>
        public void ApplayMOD(MODCHUNK lmd)
        {
            if (lmd.key != key) return;
            // A mod record must have exactly the original length, header included.
            if (lmd.data.Length != len)
            {
                MessageBox.Show(key + " 导入失败：文件大小不符");
                //如果失败就只报告不导入
                return;
            }
            IsReplaced = true;
            Repdata = (byte[])lmd.data.Clone();
        }
        public void ADDMOD(List<MODCHUNK> lmds)
        {
            if (IsReplaced)
            {
                MODCHUNK lmd;
                lmd.data = (byte[])Repdata.Clone();
                lmd.key = key;
                lmd.offset = bpos;
                lmds.Add(lmd);
            }
        }

        public void WriteData(BinaryWriter w)
        {
            if (IsReplaced)
                w.Write(getData());
        }

    }

    /// <summary>
    /// One mod record: the key's byte length, the UTF-8 key, the offset, the data length, then the
    /// data. Read and Write use the same order.
    /// </summary>
    struct MODCHUNK
    {
        public string key;
        public int offset;
        public byte[] data;

        public void Write(BinaryWriter w)
        {
            byte[] bks = Encoding.UTF8.GetBytes(key);
            w.Write(bks.Length);
            w.Write(bks);
            w.Write(offset);
            w.Write(data.Length);
            w.Write(data);
        }
        public void Read(BinaryReader r)
        {
            int statcnt = ReadCount(r);
            key = Encoding.UTF8.GetString(r.ReadBytes(statcnt));
            offset = r.ReadInt32();
            statcnt = ReadCount(r);
            data = r.ReadBytes(statcnt);
        }
        /// <summary>
        /// Rejects negative lengths and lengths longer than the bytes left, so a damaged file fails
        /// with InvalidDataException before any oversized read.
        /// </summary>
        private static int ReadCount(BinaryReader r)
        {
            int cnt = r.ReadInt32();
            if (cnt < 0 || cnt > r.BaseStream.Length - r.BaseStream.Position)
                throw new InvalidDataException();
            return cnt;
        }
    }
}
