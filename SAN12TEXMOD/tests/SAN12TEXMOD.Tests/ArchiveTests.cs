using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SAN12TEXMOD.Tests
{
    /// <summary>
    /// Builds a small archive in a fresh temp folder for each test, then checks the tree, export,
    /// replace, save and mod round trips against hand-worked byte offsets.
    /// </summary>
    public class ArchiveTests : IDisposable
    {
        // Where Archive() puts its chunks: the plain chunk, the GT1G's two 8x8 images, the inner LINK.
        const int Plain = 48, Image0 = 120, Image1 = 384, Inner = 656, ImageSize = 8 + 8 * 8 * 4;

        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string archive;

        public ArchiveTests()
        {
            Directory.CreateDirectory(dir);
            archive = Path.Combine(dir, "a.bin");
            File.WriteAllBytes(archive, Archive());
        }

        public void Dispose() { Directory.Delete(dir, true); }

        static byte[] Archive()
        {
            // The null third entry takes no space, so the inner LINK keeps index 3 in its key but
            // is the tree's third node.
            return Link(1, Chunk("DATA", 28, 1), Gt1g(Image(7), Image(13)), null, Link(32, Chunk("TEXT", 24, 5)));
        }

        static void Pad(BinaryWriter w)
        {
            while (w.BaseStream.Length % 16 != 0) w.Write((byte)0);
        }

        static byte[] Link(int tag, params byte[][] children)
        {
            var w = new BinaryWriter(new MemoryStream());
            // Tag 1 gives a 16-byte header and any other tag a 32-byte one; the 8-byte offset and
            // length entries follow it.
            w.Write(Encoding.ASCII.GetBytes("LINK")); w.Write(children.Length); w.Write(tag); w.Write(new byte[tag == 1 ? 4 : 20]);
            // Children start on 16-byte boundaries, e.g. outer (16 + 4 * 8 + 15) / 16 * 16 = 48,
            // inner (32 + 8 + 15) / 16 * 16 = 48.
            int offset = ((int)w.BaseStream.Length + 8 * children.Length + 15) / 16 * 16;
            foreach (byte[] c in children)
            {
                w.Write(c == null ? 0 : offset); w.Write(c == null ? 0 : c.Length);
                // Offsets count from the start of this LINK. For example, the 568-byte GT1G at 80
                // rounds up to 576, so the inner LINK lands at 656.
                if (c != null) offset += (c.Length + 15) / 16 * 16;
            }
            foreach (byte[] c in children.Where(c => c != null)) { Pad(w); w.Write(c); }
            Pad(w);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static byte[] Gt1g(params byte[][] images)
        {
            var w = new BinaryWriter(new MemoryStream());
            // The size field counts the whole GT1G: 32 + 4 * 2 + 2 * 264 = 568.
            w.Write(Encoding.ASCII.GetBytes("GT1G0600")); w.Write(32 + 4 * images.Length + images.Sum(i => i.Length));
            w.Write(32); w.Write(images.Length); w.Write(new byte[12]);
            // Image offsets count from the end of the 32-byte header, so the first is 8, just past
            // the two-entry table; the images sit at 80 + 40 = 120 and 120 + 264 = 384.
            int offset = 4 * images.Length;
            foreach (byte[] i in images) { w.Write(offset); offset += i.Length; }
            foreach (byte[] i in images) w.Write(i);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static byte[] Chunk(string tag, int length, int seed)
        {
            // The chunk is a 4-byte tag, then length bytes where byte i is i * seed truncated to a
            // byte; "DATA" with 28 makes the 32-byte chunk at 48.
            return Encoding.ASCII.GetBytes(tag).Concat(Enumerable.Range(0, length).Select(i => (byte)(i * seed))).ToArray();
        }

        // An 8x8 image: its header (byte 2 = log2 height << 4 | log2 width), then B, G, R, A pixels, opaque.
        static byte[] Image(int seed)
        {
            return new byte[] { 3, 0, 0x33, 0, 0, 0, 0, 0 }.Concat(Enumerable.Range(0, 256).Select(i => (byte)(i % 4 == 3 ? 255 : i * seed))).ToArray();
        }

        static byte[] Mod(int version, string key, byte[] data)
        {
            var w = new BinaryWriter(new MemoryStream());
            // Three fixed words, the version and an entry count of 1, then the entry: key length,
            // key bytes, a zero, data length and data. key.Length counts chars, so it matches the
            // byte count only for ASCII keys.
            w.Write(0x204D4433); w.Write(0x20444F4D); w.Write(0x4C4F4F54); w.Write(version); w.Write(1);
            w.Write(key.Length); w.Write(Encoding.UTF8.GetBytes(key)); w.Write(0); w.Write(data.Length); w.Write(data);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static byte[] Patched(byte[] data, int at, byte[] with)
        {
            // Works on a copy so the array passed in stays as it was.
            data = (byte[])data.Clone();
            Array.Copy(with, 0, data, at, with.Length);
            return data;
        }

        static LTNODE Node(BINFMGR mgr, params int[] path)
        {
            System.Windows.Forms.TreeNode node = mgr.RootNode;
            // Indices follow the tree, not the LINK table: the null entry has no node, so path 2
            // is the chunk keyed _root_3.
            foreach (int i in path) node = node.Nodes[i];
            return (LTNODE)node;
        }

        string File8x8(string name, Func<int, int, Color> colour)
        {
            string path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(8, 8))
            {
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 8; x++) bmp.SetPixel(x, y, colour(x, y));
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        static byte[] Pixels(Func<int, int, Color> colour)
        {
            // Row-major B, G, R, A bytes, the layout of an image chunk after its 8-byte header.
            return Enumerable.Range(0, 64).SelectMany(i => { Color c = colour(i % 8, i / 8); return new[] { c.B, c.G, c.R, c.A }; }).ToArray();
        }

        static readonly Func<int, int, Color> Gradient = (x, y) => Color.FromArgb(255, x * 30, y * 30, 200);

        [Fact]
        public void OpensTheChunkTree()
        {
            var mgr = new BINFMGR(archive);
            Assert.Equal("_ROOT", mgr.RootNode.Text);
            // Plain chunks are named by their tag bytes in hex and the others by type; index 2 is
            // absent because that entry is null.
            Assert.Equal(new[] { "0_44415441", "1_GT1G", "3_LINK" }, mgr.RootNode.Nodes.Cast<LTNODE>().Select(n => n.Text));
            Assert.Equal(new[] { "0_IMG", "1_IMG" }, Node(mgr, 1).Nodes.Cast<LTNODE>().Select(n => n.Text));
            Assert.Equal("_root_3_0", Node(mgr, 2, 0).GetFullKey());
            Assert.Equal("_root_1_1.TGA", mgr.GetChunkName(Node(mgr, 1, 1)));
            Assert.Equal("_root_3.LINK", mgr.GetChunkName(Node(mgr, 2)));
            mgr.Close();
        }

        [Fact]
        public void PreviewsTheImageOfAnImgOrGt1gNode()
        {
            var mgr = new BINFMGR(archive);
            foreach (LTNODE node in new[] { Node(mgr, 1), Node(mgr, 1, 0) })
            {
                Bitmap bmp = mgr.GetIMG(node);
                Assert.Equal(new Size(8, 8), bmp.Size);
                // A GT1G node previews its first image.
                Assert.Equal(Image(7).Skip(8), Pixels(bmp.GetPixel));
            }
            mgr.Close();
        }

        [Fact]
        public void ExportsPlainChunksImagesAndWholeLinks()
        {
            var mgr = new BINFMGR(archive);
            string outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);

            mgr.ExportFile(Node(mgr, 0), Path.Combine(dir, "plain.bin"));
            Assert.Equal(Chunk("DATA", 28, 1), File.ReadAllBytes(Path.Combine(dir, "plain.bin")));

            mgr.ExportFile(Node(mgr, 1, 1), Path.Combine(dir, "img.tga"));
            byte[] tga = File.ReadAllBytes(Path.Combine(dir, "img.tga"));
            // TGA header: type 2, width and height 8, 32 bits per pixel, and 0x28 for 8 alpha bits
            // with a top-left origin, so the chunk's pixels follow unchanged.
            Assert.Equal(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 8, 0, 8, 0, 0x20, 0x28 }, tga.Take(18));
            Assert.Equal(Image(13).Skip(8), tga.Skip(18));

            mgr.ExportFile(mgr.RootNode, Path.Combine(outDir, mgr.GetChunkName(mgr.RootNode)));
            // Only leaves are written, each named by its key and plain chunks as .COMMON; the
            // LINKs and the null entry give no file.
            Assert.Equal(new[] { "_root_0.COMMON", "_root_1_0.TGA", "_root_1_1.TGA", "_root_3_0.COMMON" },
                Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(Chunk("TEXT", 24, 5), File.ReadAllBytes(Path.Combine(outDir, "_root_3_0.COMMON")));
            mgr.Close();
        }

        [Fact]
        public void ReplacesFromAPngOrTheFilesThatExportWrote()
        {
            var mgr = new BINFMGR(archive);
            mgr.ReplaceFile(Node(mgr, 1, 1), File8x8("new.png", Gradient));
            Assert.Equal(Pixels(Gradient), Pixels(mgr.GetIMG(Node(mgr, 1, 1)).GetPixel));

            // The whole LINK takes back the files that its export wrote, named by key, here with
            // image 1's TGA in the place of image 0's.
            string outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);
            mgr.ExportFile(mgr.RootNode, Path.Combine(outDir, "_root.LINK"));
            // The expected bytes show that the export wrote image 1's original pixels, not the
            // pending gradient, so loading the files back also drops the gradient.
            File.Copy(Path.Combine(outDir, "_root_1_1.TGA"), Path.Combine(outDir, "_root_1_0.TGA"), true);
            mgr.ReplaceFile(mgr.RootNode, Path.Combine(outDir, "_root.LINK"));
            mgr.Save();
            mgr.Close();
            Assert.Equal(Patched(Archive(), Image0 + 8, Image(13).Skip(8).ToArray()), File.ReadAllBytes(archive));
        }

        [Fact]
        public void SavesInPlace()
        {
            var mgr = new BINFMGR(archive);
            string shorter = Path.Combine(dir, "short.bin");
            File.WriteAllBytes(shorter, Encoding.ASCII.GetBytes("DATA_SHORT"));
            // This puts ten bytes into a 32-byte chunk; the expected file shows that a shorter
            // replacement overwrites only its own length and the tail keeps its old bytes.
            mgr.ReplaceFile(Node(mgr, 0), shorter);
            // The inner LINK's child is the last chunk that Save() writes.
            string text = Path.Combine(dir, "text.bin"), expected = Path.Combine(dir, "expected.bin");
            File.WriteAllBytes(text, Chunk("TEXT", 24, 3));
            mgr.ReplaceFile(Node(mgr, 2, 0), text);
            mgr.Save();
            // The inner LINK's child sits at 656 + 48 = 704.
            File.WriteAllBytes(expected, Patched(Patched(Archive(), Plain, Encoding.ASCII.GetBytes("DATA_SHORT")), Inner + 48, Chunk("TEXT", 24, 3)));
            // The archive is still open here, so another process reads it.
            using (var cmp = System.Diagnostics.Process.Start("cmp", "\"" + expected + "\" \"" + archive + "\""))
            {
                cmp.WaitForExit();
                Assert.Equal(0, cmp.ExitCode);
            }
            mgr.Close();
        }

        [Fact]
        public void SavesAsAnotherFile()
        {
            var mgr = new BINFMGR(archive);
            mgr.ReplaceFile(Node(mgr, 1, 1), File8x8("new.png", Gradient));
            string copy = Path.Combine(dir, "copy.bin");
            mgr.Save(copy);
            mgr.Close();
            Assert.Equal(Patched(Archive(), Image1 + 8, Pixels(Gradient)), File.ReadAllBytes(copy));
            // Saving to another path leaves the opened archive unchanged.
            Assert.Equal(Archive(), File.ReadAllBytes(archive));
        }

        [Fact]
        public void ModMadeFromReplacedChunksImportsIntoAFreshCopy()
        {
            string fresh = Path.Combine(dir, "fresh.bin"), mod = Path.Combine(dir, "a.mod");
            File.Copy(archive, fresh);
            string text = Path.Combine(dir, "text.bin");
            File.WriteAllBytes(text, Encoding.ASCII.GetBytes("TEXT").Concat(new byte[24]).ToArray());

            var mgr = new BINFMGR(archive);
            mgr.ReplaceFile(Node(mgr, 2, 0), text);
            mgr.ReplaceFile(Node(mgr, 1, 1), File8x8("new.png", Gradient));
            // The report lists the replaced keys in tree order, not in the order they were
            // replaced.
            string report = mgr.SaveMod(mod);
            mgr.Save();
            mgr.Close();
            Assert.Equal(new[] { "生成报告：", "", "_root_1_1", "_root_3_0" }, report.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Take(4));

            mgr = new BINFMGR(fresh);
            mgr.ImpMod(mod);
            mgr.Save();
            mgr.Close();
            // The mod carries both replacements, so applying it to an untouched copy gives the
            // same bytes as saving them directly.
            Assert.Equal(File.ReadAllBytes(archive), File.ReadAllBytes(fresh));
            Assert.NotEqual(Archive(), File.ReadAllBytes(fresh));
        }

        [Fact]
        public void RefusesReplacementsThatDoNotFit()
        {
            var mgr = new BINFMGR(archive);
            string larger = Path.Combine(dir, "large.bin"), notImage = Path.Combine(dir, "text.png");
            // 33 bytes is one more than the 32-byte chunk, so the replacement is refused.
            File.WriteAllBytes(larger, new byte[33]);
            File.WriteAllText(notImage, new string('x', 40));
            Assert.Equal(new[] { "文件大小不符" }, Dialogs.Answer("OK", () => mgr.ReplaceFile(Node(mgr, 0), larger)));
            Assert.Equal(new[] { "没有图像被替换，格式错误" }, Dialogs.Answer("OK", () => mgr.ReplaceFile(Node(mgr, 1, 0), notImage)));
            mgr.Save();
            mgr.Close();
            Assert.Equal(Archive(), File.ReadAllBytes(archive));
        }

        [Fact]
        public void ImportsOnlyModsThatFit()
        {
            string other = Path.Combine(dir, "v2.mod"), small = Path.Combine(dir, "small.mod");
            File.WriteAllBytes(other, Mod(2, "_root_0", Chunk("DATA", 28, 9)));
            // A 4x4 image (byte 2 = 0x22) for the 8x8 slot: shorter than the chunk.
            byte[] image4x4 = new byte[] { 3, 0, 0x22, 0, 0, 0, 0, 0 }.Concat(Enumerable.Repeat((byte)0x77, 64)).ToArray();
            File.WriteAllBytes(small, Mod(1, "_root_1_0", image4x4));

            var mgr = new BINFMGR(archive);
            Assert.Equal(new[] { "不支持此版本MOD文件" }, Dialogs.Answer("OK", () => mgr.ImpMod(other)));
            // Answering No skips the entry, so the 8x8 image stays.
            Assert.Equal(new[] { "_root_1_0 导入失败：文件大小不符，是否强制导入？" }, Dialogs.Answer("No", () => mgr.ImpMod(small)));
            Assert.Equal(new Size(8, 8), mgr.GetIMG(Node(mgr, 1, 0)).Size);
            mgr.Save();
            mgr.Close();
            Assert.Equal(Archive(), File.ReadAllBytes(archive));

            mgr = new BINFMGR(archive);
            Dialogs.Answer("Yes", () => mgr.ImpMod(small));
            Assert.Equal(new Size(4, 4), mgr.GetIMG(Node(mgr, 1, 0)).Size);
            mgr.Save();
            mgr.Close();
            // The forced import writes only the 72 bytes given; the rest of the 264-byte slot
            // keeps its old pixels.
            Assert.Equal(Patched(Archive(), Image0, image4x4), File.ReadAllBytes(archive));
        }
    }
}
