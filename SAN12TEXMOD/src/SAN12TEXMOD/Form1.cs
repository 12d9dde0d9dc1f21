/*
 * Provides a Windows Forms editor for a nested chunk archive and a font tool. BINFMGR parses the
 * archive from offset 0 into a tree of chunks: LINKDAT containers, GT1GIMG image groups and
 * CommonCHUNK leaves. It mirrors that tree as LTNODE tree nodes, whose path keys index a
 * dictionary of the chunks. Replacing or importing a mod only stores new bytes on a leaf chunk.
 * Saving writes just those bytes back at the positions they were read from, and mods carry the
 * same bytes keyed by path. TGAFILE reads and writes headers with four bytes per pixel, and the
 * form also drives S12FONT for font previews and rebuilds.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SAN12TEXMOD
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Null until the first archive opens. The archive handlers return early while it is null,
        /// and export and replace can't reach it then, because the tree has no node to select.
        /// </summary>
        private BINFMGR binmgr;
        private S12FONT s12font;

        public Form1()
        {
            InitializeComponent();
            // The selected index later picks an entry of convs in openFontToolStripMenuItem_Click,
            // so the combo items must stay in the order None, Simplified, Traditional.
            comboBox1.SelectedIndex = 0;
        }

        private void ShowPreview(LTNODE node)
        {
            // GT1G sub-images carry the type "IMG". Other nodes carry their tag name, so a group
            // previews only when that name is exactly "GT1G".
            if (node.ChunkType == "IMG" || node.ChunkType == "GT1G")
                pictureBox1.Image = binmgr.GetIMG(node);
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            // The old manager holds its archive stream open until Close, so it is released before
            // the next file is opened.
            if (binmgr != null) binmgr.Close();
            binmgr = new BINFMGR(openFileDialog1.FileName);
            pictureBox1.Image = null;
            treeView1.Nodes.Clear();
            // The root node already holds the whole hierarchy, because LINKDAT adds a child node
            // for each chunk while it parses.
            treeView1.Nodes.Add(binmgr.RootNode);
            binmgr.RootNode.Expand();
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The cast holds because the tree only ever receives binmgr.RootNode and the LTNODEs
            // added beneath it.
            ShowPreview((LTNODE)e.Node);
        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LTNODE node = treeView1.SelectedNode as LTNODE;
            if (node == null) return;
            // Proposes the chunk's path key as the file name. For example, leaf 5 of link 2 gives
            // "_root_2_5.TGA" for an IMG chunk, or "_root_2_5.COMMON" for a plain one.
            saveFileDialog1.FileName = binmgr.GetChunkName(node);
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                binmgr.ExportFile(node, saveFileDialog1.FileName);
        }

        private void replaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LTNODE node = treeView1.SelectedNode as LTNODE;
            if (node == null) return;
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            binmgr.ReplaceFile(node, openFileDialog1.FileName);
            // The preview is refreshed so that a replaced image shows at once. ShowPreview ignores
            // non-image nodes.
            ShowPreview(node);
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (binmgr != null) binmgr.Save();
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (binmgr == null) return;
            saveFileDialog1.FileName = "";
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                binmgr.Save(saveFileDialog1.FileName);
        }

        private void saveModToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (binmgr == null) return;
            saveFileDialog1.FileName = "";
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                MessageBox.Show(binmgr.SaveMod(saveFileDialog1.FileName));
        }

        private void impModToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (binmgr == null) return;
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            binmgr.ImpMod(openFileDialog1.FileName);
            // Mod data may have replaced the selected image, so its preview is redrawn.
            if (treeView1.SelectedNode != null) ShowPreview((LTNODE)treeView1.SelectedNode);
        }

        private void openFontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            // If the second dialog is cancelled, S12FONT receives this empty table instead of a
            // file's contents.
            byte[] table = new byte[0];
            openFileDialog2.FileName = "";
            if (openFileDialog2.ShowDialog() == DialogResult.OK)
                table = File.ReadAllBytes(openFileDialog2.FileName);
            // Indexed by comboBox1.SelectedIndex, so its order must match the combo items.
            Microsoft.VisualBasic.VbStrConv[] convs = { Microsoft.VisualBasic.VbStrConv.None,
                Microsoft.VisualBasic.VbStrConv.SimplifiedChinese, Microsoft.VisualBasic.VbStrConv.TraditionalChinese };
            s12font = new S12FONT(File.ReadAllBytes(openFileDialog1.FileName), table, convs[comboBox1.SelectedIndex]);
            s12font.Md = SetProgress;
            listBox1.Items.Clear();
            listBox1.Items.AddRange(s12font.GetCharList());
            tabControl1.SelectedTab = tabPage2;
        }

        private void SetProgress(int pos)
        {
            // Value is pos+1, so with Maximum set to three steps per character, a pos of Count*3-1
            // fills the bar exactly.
            progressBar1.Value = pos + 1;
            // ReBuild runs on the UI thread inside the click handler, so the bar is repainted
            // immediately rather than when the handler returns.
            progressBar1.Update();
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i = listBox1.SelectedIndex;
            if (i < 0) return;
            // The same list index selects the character in all three preview sizes.
            pictureBox2.Image = s12font.GetF20(i);
            pictureBox3.Image = s12font.GetF24(i);
            pictureBox4.Image = s12font.GetF64(i);
        }

        private void rebuildFontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (s12font == null || fontDialog1.ShowDialog() != DialogResult.OK) return;
            s12font.buifnt = fontDialog1.Font;
            // Three progress steps per listed character. SetProgress depends on this range for the
            // values it assigns.
            progressBar1.Maximum = listBox1.Items.Count * 3;
            s12font.ReBuild();
            // The selection handler is re-run to redraw the previews from the rebuilt font. It
            // returns at once when nothing is selected.
            listBox1_SelectedIndexChanged(listBox1, EventArgs.Empty);
        }

        private void saveFontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (s12font == null) return;
            saveFileDialog1.FileName = "";
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                s12font.Save(saveFileDialog1.FileName);
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the archive stream, which stays open for the whole session so that Save can
            // write into it.
            if (binmgr != null) binmgr.Close();
        }
    }
    /// <summary>
    /// Owns the open archive stream, the parsed chunk tree and a dictionary from each chunk's path
    /// key to the chunk. Every tree-node operation resolves its chunk through that dictionary.
    /// </summary>
    internal class BINFMGR
    {
        private string binfname;
        private LTNODE rootNode;
        private LINKDAT rootlink;
        private BinaryReader r;
        private FileStream curfs;
        /// <summary>
        /// Keyed by LTNODE.GetFullKey(), such as "_root" for the root link or "_root_2_5" for a
        /// nested leaf.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, IBinCHUNK> chunkdic;
        public string CurBinFile
        {
            get { return binfname; }
        }
        public LTNODE RootNode
        {
            get { return rootNode; }
        }

        public BINFMGR(string bfname)
        {
            binfname = bfname;
            chunkdic = new System.Collections.Generic.Dictionary<string, IBinCHUNK>();
            rootNode = new LTNODE("", "root", "ROOT");
            // File.Open with only a mode requests read and write access without sharing. Save()
            // needs that write access to overwrite the archive in place.
            curfs = File.Open(bfname, FileMode.Open);
            r = new BinaryReader(curfs);
            // If parsing throws, the stream is closed before the exception reaches the caller, so
            // a failed open does not keep the file locked.
            try
            {
                rootlink = new LINKDAT(r, 0, rootNode);
            }
            catch
            {
                curfs.Close();
                throw;
            }
            rootlink.isroot = true;

            // Registers the root and, recursively, every non-null descendant under its path key.
            AddToDic(chunkdic, rootlink);
        }
        public void ImpMod(string fname)
        {
            BinaryReader cr = new BinaryReader(new MemoryStream(File.ReadAllBytes(fname)));
            // The first 12 bytes hold the tag words that SaveMod writes. They are skipped
            // unchecked, and only the version at offset 12 is tested.
            cr.BaseStream.Position = 12;
            int modver = cr.ReadInt32();
            if (modver != 1)
            {
                cr.Close();
                MessageBox.Show("不支持此版本MOD文件");
                return;
            }
            int modnum = cr.ReadInt32();
            MODCHUNK[] modarray = new MODCHUNK[modnum];

            for (int i = 0;i < modnum; i++)
            {
                // Read runs on the array element itself, so the struct is filled in place. The
                // same call through a List indexer would change only a copy.
                modarray[i].Read(cr);
            }
            cr.Close();

            for (int i = 0; i < modnum; i++)
            {
                // Each entry goes straight to the chunk registered under its key. That chunk's
                // ApplayMOD then checks the size, and the offset stored in the entry plays no part
                // in it.
                chunkdic[modarray[i].key].ApplayMOD(modarray[i]);
            }

        }
        public string SaveMod(string fname)
        {

            System.Collections.Generic.List<MODCHUNK> Modlist = new System.Collections.Generic.List<MODCHUNK>();
            // Depth-first walk of the tree. Only chunks holding replacement data add an entry, so
            // an unedited archive gives a file with a count of 0.
            rootlink.ADDMOD(Modlist);

            System.Text.StringBuilder rstr = new System.Text.StringBuilder();
            rstr.AppendLine("生成报告：");
            rstr.AppendLine();

            BinaryWriter w = new BinaryWriter(File.Create(fname));
            w.Write(0x204D4433); //"3DM "
            w.Write(0x20444F4D);//"MOD "
            w.Write(0x4C4F4F54);// "TOOL"
            // Version 1 is the only one ImpMod accepts. The entry count follows at offset 16.
            w.Write(1);

            w.Write(Modlist.Count);

            for (int i = 0; i < Modlist.Count; i++)
            {
                Modlist[i].Write(w);
                rstr.AppendLine(Modlist[i].key);
            }
            w.Flush();
            w.Close();

            return rstr.ToString();
        }
        public void Save()
        {
            // The archive is overwritten in place through the open file stream. The writer is flushed
            // but left unclosed, since closing it would close curfs.
            BinaryWriter w = new BinaryWriter(curfs);
            w.BaseStream.Position = 0;
            // The root link was read at offset 0, so its child offsets are relative to the rewound
            // position.
            rootlink.WriteData(w);
            w.Flush();
        }
        public void Save(string sname)
        {
            BinaryWriter w = new BinaryWriter(File.Create(sname));
            // The whole archive is copied first, so that the replaced chunks land on it as Save()
            // writes them in place.
            curfs.Position = 0;
            // CopyTo starts from curfs's current position, which chunk reads can leave anywhere,
            // hence the rewind just before it.
            curfs.CopyTo(w.BaseStream);
            // The output is rewound so the root link writes its replacements at the same offsets
            // as in the source file.
            w.BaseStream.Position = 0;
            rootlink.WriteData(w);
            w.Flush();
            w.Close();
        }
        /// <summary>
        /// Dictionary.Add throws on a duplicate key. Keys stay unique because each one is built
        /// from distinct sibling indices along a tree path.
        /// </summary>
        public void AddToDic(System.Collections.Generic.Dictionary<string, IBinCHUNK> cdic, LINKDAT pLink)
        {
            cdic.Add(pLink.KEY, pLink);
            for (int i = 0; i < pLink.ChildNum; i++)
            {
                // Zero-length table entries leave a null child with no tree node. They are skipped
                // here and in every walk over children.
                if (pLink.children[i] == null) continue;
                if (pLink.children[i].ChunkType == BINCHUNKTYPE.LINK)
                    AddToDic(cdic, pLink.children[i] as LINKDAT);
                else if (pLink.children[i].ChunkType == BINCHUNKTYPE.GT1G)
                    AddToDic(cdic, pLink.children[i] as GT1GIMG);
                else
                    cdic.Add(pLink.children[i].KEY, pLink.children[i]);
            }
        }
        /// <summary>
        /// Registers a GT1G group and each of its image sub-chunks, so single images can be looked
        /// up for preview, export and replace.
        /// </summary>
        public void AddToDic(System.Collections.Generic.Dictionary<string, IBinCHUNK> cdic, GT1GIMG pGT1G)
        {
            cdic.Add(pGT1G.KEY, pGT1G);
            for (int i = 0; i < pGT1G.ChildNum; i++)
            {
                if (pGT1G.children[i] == null) continue;
                cdic.Add(pGT1G.children[i].KEY, pGT1G.children[i]);
            }
        }
        public string GetChunkName(LTNODE tNode)
        {
            IBinCHUNK chunk = chunkdic[tNode.GetFullKey()];
            // Non-image chunks get their enum type as the extension. IMG chunks are named .TGA,
            // matching what GT1GIMG.Export writes.
            string strret = tNode.GetFullKey() + "." + chunk.ChunkType;
            if (chunk.ChunkType == BINCHUNKTYPE.IMG)
                strret = tNode.GetFullKey() + ".TGA";
            return strret;
        }
        public System.Drawing.Bitmap GetIMG(LTNODE tNode)
        {
            // Works only for chunks implementing IHasIMG. ShowPreview limits calls to nodes of
            // type IMG or GT1G.
            IHasIMG chunk = chunkdic[tNode.GetFullKey()] as IHasIMG;
            return chunk.GetImg();
        }
        public void ExportFile(LTNODE tNode, string sname)
        {
            IBinCHUNK chunk = chunkdic[tNode.GetFullKey()];
            // For a container, the chosen name's directory receives the whole subtree. For a leaf,
            // the file receives its bytes.
            chunk.Export(sname);
        }
        public void ReplaceFile(LTNODE tNode, string rname)
        {
            IBinCHUNK chunk = chunkdic[tNode.GetFullKey()];
            // For a container, fname only supplies a directory, and the children look there for
            // files named as Export wrote them.
            chunk.Replace(rname);
        }
        public void Close()
        {
            curfs.Close();
            r.Close();
        }
    }
    /// <summary>
    /// Mod entry layout, all integers little-endian: key length, UTF-8 key bytes, offset, data
    /// length, data. Write and Read are exact mirrors.
    /// </summary>
    struct MODCHUNK
    {
        public string key;
        public int offset;
        public byte[] data;
        public void Write(BinaryWriter w)
        {
            byte[] kdata = System.Text.Encoding.UTF8.GetBytes(key);
            w.Write(kdata.Length);
            w.Write(kdata);
            w.Write(offset);
            w.Write(data.Length);
            w.Write(data);
        }
        public void Read(BinaryReader r)
        {
            int keylen = r.ReadInt32();
            key = System.Text.Encoding.UTF8.GetString(r.ReadBytes(keylen));
            offset = r.ReadInt32();
            int datalen = r.ReadInt32();
            data = r.ReadBytes(datalen);

        }
    }
    /// <summary>
    /// A leaf holding a region of len bytes at bpos in a reader. It keeps optional replacement
    /// bytes that are written over that region on save and included in mods.
    /// </summary>
    internal class CommonCHUNK : IBinCHUNK
    {
        private BINCHUNKTYPE ccType;
        private BinaryReader cr;
        private int bpos;
        private int len;
        private string key;
        private bool IsReplaced;
        private byte[] Repdata;

        /// <summary>
        /// True only when this chunk created its own MemoryStream reader. The stream-based
        /// constructor shares the archive reader that BINFMGR closes.
        /// </summary>
        private bool allowClose;

        public BINCHUNKTYPE ChunkType
        {
            get { return ccType; }
        }
        public string KEY
        {
            get { return key; }
        }
        /// <summary>
        /// Only a privately owned reader is closed here, never the shared archive reader.
        /// </summary>
        ~CommonCHUNK()
        {
            if (allowClose) cr.Close();
        }
        public CommonCHUNK(byte[] telinkdata, string ckey)
        {
            BinaryReader rr = new BinaryReader(new MemoryStream(telinkdata));
            // The whole array becomes the region: bpos 0 and len equal to its length.
            INIT(rr, 0, telinkdata.Length, ckey);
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
        public void Replace(string fname)
        {
            // A missing file is silently ignored, which lets LINKDAT.Replace offer a name for
            // every child whether or not it exists.
            if (File.Exists(fname))
            {
                IsReplaced = true;
                Repdata = File.ReadAllBytes(fname);
                // Data may be shorter than the region, and then only its first bytes are
                // overwritten on save. Longer data is refused, and the stored array is ignored
                // because IsReplaced is false.
                if (Repdata.Length >len)
                {
                    IsReplaced = false;
                    MessageBox.Show("文件大小不符");
                }
            }
        }
        public void ApplayMOD(MODCHUNK lmd)
        {
            // Containers pass every entry to all their children, so each leaf drops entries whose
            // key is not its own.
            if (lmd.key != key) return;
            // Unlike Replace, a mod entry must match the region length exactly.
            if (lmd.data.Length != len)
            {
                MessageBox.Show(key + " 导入失败：文件大小不符");
                return;
            }
            IsReplaced = true;
            Repdata = (byte[])lmd.data.Clone();
        }
        /// <summary>
        /// Records the current bpos as the entry offset. Only chunks with replacement data
        /// contribute.
        /// </summary>
        public void ADDMOD(System.Collections.Generic.List<MODCHUNK> lmds)
        {
            if (IsReplaced)
            {
                MODCHUNK nmd;
                // The entry gets its own copy, so later edits to this chunk don't alter a list
                // already built.
                nmd.data =(byte[]) Repdata.Clone();
                nmd.key = key;
                nmd.offset = bpos;
                lmds.Add(nmd);
            }
        }
        public byte[] getData()
        {
            if (IsReplaced)
                return Repdata;
            // Reads through the shared reader, which moves its position. Callers that read
            // afterwards must seek first.
            cr.BaseStream.Position = bpos;
            return cr.ReadBytes(len);
        }
        public void Export(string sname)
        {
            BinaryWriter w = new BinaryWriter(File.Create(sname));
            w.Write(getData());
            w.Flush();
            w.Close();
        }
        public void WriteData(BinaryWriter w)
        {
            // An unchanged chunk writes nothing and leaves the original bytes in place, so the
            // stream must already hold the archive, as in Save() and Save(string).
            if (IsReplaced)
                w.Write(getData());
        }

    }
    /// <summary>
    /// A container chunk. Its header holds a child count and a table of offset and length pairs
    /// relative to the container's start, and each child is parsed recursively by its tag.
    /// </summary>
    internal class LINKDAT : IBinCHUNK
    {
        UInt32 header;
        int fnum;
        int typetag;
        byte[] HeadSkip;
        byte[] Blank;


        private LTNODE self;

        private CNODEINFO[] cinfos;
        public IBinCHUNK[] children;
        public int ChildNum
        {
            get { return fnum; }
        }
        private BINCHUNKTYPE ccType;
        private string key;
        private BinaryReader cr;

        public bool isroot;
        public BINCHUNKTYPE ChunkType
        {
            get { return ccType; }
        }
        public string KEY
        {
            get { return key; }
        }
        public byte[] getData()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter wr = new BinaryWriter(ms);
            WriteData(wr);
            wr.Flush();
            return ms.ToArray();
        }
        public void WriteDataSP(BinaryWriter w)
        {
            // The writer's current position is taken as this container's start, mirroring how Init
            // received bpos. The root starts at 0, and a nested link at its offset plus its
            // parent's start.
            int bpos = (int)w.BaseStream.Position;
            for (int i = 0; i < fnum; i++)
            {
                // The position is reset before every child, because a child may write nothing or
                // may move the stream while writing its own children.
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
            Init(r, bpos, tNode);
            isroot = false;
        }
        public void Init(BinaryReader r, int bpos, LTNODE tNode)
        {
            // The key is taken from the node, which the parent has already attached under its own
            // node, so the key carries the full path.
            key = tNode.GetFullKey();
            cr = r;
            ccType = BINCHUNKTYPE.LINK;
            self = tNode;
            r.BaseStream.Position = bpos;
            header = r.ReadUInt32();
            fnum = r.ReadInt32();
            typetag = r.ReadInt32();
            // The tag sets the header size: 16 bytes for tag 1 and 32 for tag 32. Any other tag
            // aborts parsing with its value in hex.
            if (typetag == 1)
                HeadSkip = r.ReadBytes(4);
            else if(typetag ==32)
                HeadSkip = r.ReadBytes(20);
            else
                throw new Exception("UnknowTag:" + typetag.ToString("X8"));

            cinfos = new CNODEINFO[fnum];
            children = new IBinCHUNK[fnum];
            for (int i = 0; i < fnum; i++)
            {
                cinfos[i].offset = r.ReadInt32();
                cinfos[i].len = r.ReadInt32();
            }

            // Keeps the bytes between the end of the offset table and the first child. For
            // example, a 16-byte header with two entries ends at bpos+32, so a first offset of
            // 0x40 keeps 32 bytes.
            Blank = r.ReadBytes(cinfos[0].offset + bpos - (int)r.BaseStream.Position);

            for (int i = 0; i < fnum; i++)
            {
                // Zero-length entries get no child and no tree node, so visible node numbers can
                // skip indices.
                if (cinfos[i].len == 0)
                    continue;
                r.BaseStream.Position = cinfos[i].offset + bpos;
                // Peeks the child's tag without moving the reader, then seeks are done by each
                // child's constructor.
                string chunkname = GetNodeName(r, cinfos[i].len);
                LTNODE newNode = new LTNODE(i.ToString(), i.ToString(), chunkname);
                // The node is attached before the child is built, because the child's constructor
                // computes its key from the node's parent chain.
                self.Nodes.Add(newNode);
                
                // A child becomes a container or image group only when its tag is a HEADTAG member
                // whose name starts with LINK or GT1G. A hex fallback name never starts that way.
                if (chunkname.StartsWith("LINK"))
                {
                    children[i] = new LINKDAT(r, cinfos[i].offset + bpos, newNode);
                }
                else if (chunkname.StartsWith("GT1G"))
                {
                    children[i] = new GT1GIMG(r, cinfos[i].offset + bpos, newNode);
                }
                else
                {
                    children[i] = new CommonCHUNK(r, cinfos[i].offset + bpos, cinfos[i].len, newNode.GetFullKey());
                }

            }

        }
        public void ApplayMOD(MODCHUNK lmd)
        {
            for (int i = 0; i < fnum; i++)
            {
                children[i].ApplayMOD(lmd);
            }

        }
        public void Replace(string fname)
        {
            // Each child gets the same directory and a name of the form KEY.ChunkType. Nested
            // containers reuse that directory, so one flat folder covers the whole subtree.
            string bpth = Path.GetDirectoryName(fname);
            for (int i = 0; i < fnum; i++)
            {
                if (children[i] == null) continue;
                string tname = bpth + "\\" + children[i].KEY + "." + children[i].ChunkType.ToString();
                children[i].Replace(tname);
            }
        }
        public void ADDMOD(System.Collections.Generic.List<MODCHUNK> lmds)
        {

            for (int i = 0; i < fnum; i++)
            {
                if (children[i] == null) continue;
                children[i].ADDMOD(lmds);
            }
        }
        public void Export(string sname)
        {
            // Mirrors Replace. Every descendant lands in this one directory under its full key, so
            // the folder can later be fed back to Replace unchanged.
            string bpth = Path.GetDirectoryName(sname);
            for (int i = 0; i < fnum; i++)
            {
                if (children[i] == null) continue;
                children[i].Export(bpth + "\\" + children[i].KEY + "." + children[i].ChunkType.ToString());
            }
        }
        private string GetNodeName( BinaryReader r,int len)
        {
            // Eight bytes are read and the position is restored. Only the first four form the tag.
            byte[] headbuf = r.ReadBytes(8);
            r.BaseStream.Position -= 8;
            return GetNodeName(headbuf, r, len);
        }
        private string GetNodeName(byte[] headbuf, BinaryReader r,int len)
        {
            UInt32 head = GetBigEndianHeader(headbuf);
            string nodename = head.ToString("X8");
            // A defined HEADTAG value gives its member name. Otherwise the tag is shown as eight
            // hex digits.
            if (Enum.IsDefined(typeof(HEADTAG), head))
            {
                HEADTAG nt = (HEADTAG)head;
                nodename = nt.ToString();
            }
            return nodename;
        }
        /// <summary>
        /// The bytes are reversed before BitConverter reads them, so, on a little-endian machine,
        /// bytes 01 02 03 04 give 0x01020304, the order in which the tag appears in the file.
        /// </summary>
        public static UInt32 GetBigEndianHeader(byte[] buf)
        {
            byte[] rbuf = new byte[4];
            rbuf[3] = buf[0];
            rbuf[2] = buf[1];
            rbuf[1] = buf[2];
            rbuf[0] = buf[3];
            return BitConverter.ToUInt32(rbuf, 0);
        }
    }

    /// <summary>
    /// A tree node that carries a path segment key and a chunk type. Its text joins the display
    /// name and the type, such as "2_GT1G", or "_ROOT" for the root.
    /// </summary>
    internal class LTNODE : System.Windows.Forms.TreeNode
    {
        private string key;
        private string ltype;
        public string KEY
        {
            get { return key; }
        }
        public string ChunkType
        {
            get { return ltype; }
        }
        public LTNODE(string nname, string keyName, string ctype ) : base( nname + "_" + ctype)
        {
            key = keyName;
            ltype = ctype;
        }
        /// <summary>
        /// Prepends "_" and this key, then recurses to the parent. For leaf 5 of link 2 under the
        /// root, "_5" becomes "_2_5", then "_root_2_5", and the root has no LTNODE parent, which
        /// ends the recursion.
        /// </summary>
        public string GetFullKey(string curk)
        {
            curk = "_" + key + curk;
            LTNODE tnode = Parent as LTNODE;
            if (tnode != null)
                curk = tnode.GetFullKey(curk);
            return curk;
        }
        public string GetFullKey()
        {
            return GetFullKey("");
        }
    }
    /// <summary>
    /// An image group. Its 20-byte fixed header gives the total size, the header length (defoffset)
    /// and an image count, followed by an offset table; each image is a GT1GIMGCHUNK placed at its
    /// offset past the header.
    /// </summary>
    internal class GT1GIMG : IBinCHUNK , IHasIMG
    {
        UInt32 header0;
        UInt32 header1;
        int fileSize;
        int defoffset;
        int fnum;
        byte[] HeadSkip;

        private LTNODE self;
        private CNODEINFO[] cinfos;
        public GT1GIMGCHUNK[] children;
        private BINCHUNKTYPE ccType;
        private string key;
        private BinaryReader cr;
        private bool allowClose;
        public int ChildNum
        {
            get { return fnum; }
        }
        public BINCHUNKTYPE ChunkType
        {
            get { return ccType; }
        }
        public string KEY
        {
            get { return key; }
        }
        ~GT1GIMG()
        {
            if (allowClose) cr.Close();
        }
        public byte[] getData()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter wr = new BinaryWriter(ms);
            WriteData(wr);
            wr.Flush();
            return ms.ToArray();
        }
        public void WriteDataSP(BinaryWriter w)
        {
            int bpos = (int)w.BaseStream.Position;
            for (int i = 0; i < fnum; i++)
            {
                // Adds defoffset, as Init does when it builds each child, so images are written
                // back where they were read.
                w.BaseStream.Position = cinfos[i].offset + bpos + defoffset;
                children[i].WriteData(w);
            }
        }
        public void WriteData(BinaryWriter w)
        {
            WriteDataSP(w);
        }
        public GT1GIMG(byte[] telinkdata, LTNODE tNode)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(telinkdata));
            Init(r, 0, tNode);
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
            // Skips the rest of the header, since the five fields just read take 20 of its
            // defoffset bytes.
            HeadSkip = r.ReadBytes(defoffset - 20);

            cinfos = new CNODEINFO[fnum];
            children = new GT1GIMGCHUNK[fnum];
            int[] ofsets = new int[fnum+1];
            for (int i = 0; i < fnum; i++)
                ofsets[i] = r.ReadInt32();
            // fileSize acts as the end of the last image, so each length is the next offset minus
            // this one.
            ofsets[fnum] = fileSize;
            for (int i = 0; i < fnum; i++)
            {
                cinfos[i].offset = ofsets[i];
                cinfos[i].len = ofsets[i + 1] - ofsets[i];
            }
            // fileSize counts from the group start but offsets count from past the header. With
            // defoffset 0x20, fileSize 0x1020 and offsets 0x10 and 0x810, the lengths are 0x800
            // and 0x7F0.
            if (fnum > 0)
                cinfos[fnum - 1].len -= defoffset;
            for (int i = 0; i < fnum; i++)
            {
                r.BaseStream.Position = cinfos[i].offset + bpos;
                LTNODE newNode = new LTNODE(i.ToString(), i.ToString(), "IMG");
                self.Nodes.Add( newNode);
                // Each image node has type "IMG", and its key is registered by BINFMGR.AddToDic
                // for lookup.
                children[i] = new GT1GIMGCHUNK(r, cinfos[i].offset + bpos + defoffset, cinfos[i].len, newNode.GetFullKey());
            }

        }
        public System.Drawing.Bitmap GetImg()
        {
            if (fnum > 0)
                return children[0].GetImg();
            // An empty group previews as a blank 4 by 4 bitmap.
            return new System.Drawing.Bitmap(4, 4);
        }
        /// <summary>
        /// Maps each file's lowercased name without extension to its path. The first match wins, so
        /// earlier patterns take priority when several files share a name.
        /// </summary>
        private void AddPthDic(System.Collections.Generic.Dictionary<string, string> kfdic, string opth, string sestr)
        {
            string[] lfs = Directory.GetFiles(opth, sestr, SearchOption.TopDirectoryOnly);
            for (int i = 0; i < lfs.Length; i++)
            {
                string tkey = Path.GetFileNameWithoutExtension(lfs[i]);
                if (!kfdic.ContainsKey(tkey.ToLower()))
                    kfdic.Add(tkey.ToLower(), lfs[i]);
            }
        }
        /// <summary>
        /// Only the directory of fname is used. An image replaces a child when its file name
        /// matches the child's key, ignoring case, whatever its extension among those listed.
        /// </summary>
        public void Replace(string fname)
        {
            string bpth = Path.GetDirectoryName(fname);
            System.Collections.Generic.Dictionary<string, string> fnamedic = new System.Collections.Generic.Dictionary<string, string>();
            AddPthDic(fnamedic, bpth, "*.tga");
            AddPthDic(fnamedic, bpth, "*.TGA");
            AddPthDic(fnamedic, bpth, "*.bmp");
            AddPthDic(fnamedic, bpth, "*.png");
            AddPthDic(fnamedic, bpth, "*.jpg");
            AddPthDic(fnamedic, bpth, "*.gif");
            AddPthDic(fnamedic, bpth, "*.tiff");

            for (int i = 0; i < fnum; i++)
            {
                if (fnamedic.ContainsKey(children[i].KEY.ToLower()))
                {
                    children[i].Replace(fnamedic[children[i].KEY.ToLower()]);
                }
            }
        }
        public void ApplayMOD(MODCHUNK lmd)
        {
            for (int i = 0; i < fnum; i++)
            {
                children[i].ApplayMOD(lmd);
            }

        }
        public void ADDMOD(System.Collections.Generic.List<MODCHUNK> lmds)
        {
            for (int i = 0; i < fnum; i++)
            {
                children[i].ADDMOD(lmds);
            }
        }
        public void Export(string sname)
        {
            string bpth = Path.GetDirectoryName(sname);
            for (int i = 0; i < fnum; i++)
            {
                // Every image is exported as KEY.TGA into the chosen directory, the names that
                // Replace later matches.
                children[i].Export(bpth + "\\" + children[i].KEY + ".TGA");
            }
        }
    }
    /// <summary>
    /// Reads and writes the image files. The header is taken as 12 bytes, then 16-bit width, height
    /// and a flag word, followed by four bytes per pixel.
    /// </summary>
    struct TGAFILE
    {
        public int imgw;
        public int imgh;
        public byte[] imgdatas;
        public TGAFILE(string fname)
        {
            BinaryReader tr = new BinaryReader(new MemoryStream(File.ReadAllBytes(fname)));
            // Width, height and the flag word are read at offsets 12, 14 and 16, and the pixels
            // follow at 18.
            tr.BaseStream.Position = 12;
            imgw = tr.ReadUInt16();
            imgh = tr.ReadUInt16();
            int tflag = tr.ReadUInt16();
            if (tflag == 0x0820)
            {
                imgdatas = new byte[imgw * imgh * 4];
                //翻转图像  2013/4/21
                byte[] srcData = tr.ReadBytes(imgw * imgh * 4); 
                for (int y = 0; y < imgh; y++)
                {
                    // Destination row y takes source row imgh-1-y, so with imgh 3, row 0 receives
                    // row 2, reversing the row order.
                    int d = (imgh - 1 - y) * imgw * 4;
                    int s = y * imgw * 4;
                    Array.Copy(srcData, d, imgdatas, s, imgw * 4);
                }
            }
            else if ((tflag == 0x2020) || (tflag == 0x2820))
                imgdatas = tr.ReadBytes(imgw * imgh * 4);
            else
            {
                // Any other flag value leaves imgdatas null.
                imgdatas = null;
            }

            tr.Close();
        }

        public static void SaveTGA(string sname,byte[] tdata,int imgw,int imgh)
        {
            BinaryWriter w = new BinaryWriter(File.Create(sname));
            // Writes bytes 00 00 02 00 and then eight zeros, so width lands at offset 12, where
            // the constructor reads it.
            w.Write(0x00020000);
            w.Write(0);
            w.Write(0);
            w.Write((UInt16)imgw);
            w.Write((UInt16)imgh);
            // 0x2820 is a flag the constructor copies without reordering rows, so a saved file
            // reads back with the same row order.
            w.Write((UInt16)0x2820);
            w.Write(tdata);
            w.Flush();
            w.Close();
        }
    }

}
