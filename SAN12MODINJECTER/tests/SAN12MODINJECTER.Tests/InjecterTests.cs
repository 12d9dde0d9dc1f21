using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SAN12MODINJECTER.Tests
{
    public class InjecterTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public InjecterTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        // LINK (tag 1) of two children: a 32-byte plain chunk at 0x20, then a GT1G at 0x40 holding
        // one 4x4 image (8-byte header, 64 bytes of pixels) at 0x40 + 0x18 + 4.
        static byte[] Archive()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Tag 1 plus the trailing 0 make a 16-byte header. With two 8-byte entries the table
            // ends at 0x20, so no gap comes before the first child.
            w.Write(Encoding.ASCII.GetBytes("LINK")); w.Write(2); w.Write(1); w.Write(0);
            w.Write(0x20); w.Write(32); w.Write(0x40); w.Write(0x18 + 4 + 72);
            // "DATA" is not a known tag, so this 32-byte chunk is parsed as a plain chunk with key
            // "_root_0".
            w.Write(Encoding.ASCII.GetBytes("DATA")); w.Write(Enumerable.Range(1, 28).Select(i => (byte)i).ToArray());
            // fileSize is 100 and defoffset is 0x18. The final 0 fills the defoffset - 20 = 4
            // skipped bytes. Image offset 4 then gives 0x40 + 0x18 + 4 = 0x5C and a length of 100
            // - 4 - 0x18 = 72.
            w.Write(Encoding.ASCII.GetBytes("GT1G0600")); w.Write(0x18 + 4 + 72); w.Write(0x18); w.Write(1); w.Write(0);
            w.Write(4);
            // Byte 0x22 makes the image 4 by 4, so 64 pixel bytes follow the 8-byte header.
            w.Write(new byte[] { 3, 0, 0x22, 0, 0, 0, 0, 0 }); w.Write(Enumerable.Range(0, 64).Select(i => (byte)(i * 3)).ToArray());
            return ms.ToArray();
        }

        static byte[] Mod(int version, params Tuple<string, byte[]>[] records)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // This is the same header SaveMod writes. Every offset is 0 because import matches
            // records by key.
            w.Write(0x204D4433); w.Write(0x20444F4D); w.Write(0x4C4F4F54); w.Write(version); w.Write(records.Length);
            foreach (var r in records)
            {
                byte[] key = Encoding.UTF8.GetBytes(r.Item1);
                w.Write(key.Length); w.Write(key); w.Write(0); w.Write(r.Item2.Length); w.Write(r.Item2);
            }
            return ms.ToArray();
        }

        static Tuple<string, byte[]> Record(string key, int length, byte fill)
        {
            return Tuple.Create(key, Enumerable.Repeat(fill, length).ToArray());
        }

        // Runs Program.Main as the exe would, closing each MessageBox it shows and returning their texts.
        static List<string> RunMain(params string[] args)
        {
            var shown = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The box's modal loop keeps the timer ticking. Every open form in the process is
                // collected, which is why tests run one at a time. The text is read from a private
                // msgbox_text field that this expects on the box's form.
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            timer.Stop();
            return shown;
        }

        string Write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void WritesModRecordsIntoTheirChunks()
        {
            string archive = Write("a.bin", Archive());
            string mod = Write("a.mod", Mod(1, Record("_root_0", 32, 0xAA), Record("_root_1_0", 72, 0xBB)));

            // Main shows one completion box. 0x5C is the image chunk start worked out in Archive.
            Assert.Equal(new[] { "导入MOD完成" }, RunMain(archive, mod));

            byte[] expected = Archive();
            Array.Copy(Enumerable.Repeat((byte)0xAA, 32).ToArray(), 0, expected, 0x20, 32);
            Array.Copy(Enumerable.Repeat((byte)0xBB, 72).ToArray(), 0, expected, 0x5C, 72);
            Assert.Equal(expected, File.ReadAllBytes(archive));
        }

        [Fact]
        public void ReportsBadArgumentsAndLeavesFilesAlone()
        {
            string archive = Write("a.bin", Archive());
            string missing = Path.Combine(dir, "none.mod");

            Assert.Equal(new[] { "参数错误" }, RunMain(archive));
            Assert.Equal(new[] { "找不到：" + missing }, RunMain(archive, missing));
            Assert.Equal(new[] { "找不到：" + missing }, RunMain(missing, archive));
            Assert.Equal(Archive(), File.ReadAllBytes(archive));
        }

        [Fact]
        public void ReportsModsThatDoNotFit()
        {
            string archive = Write("a.bin", Archive());

            string other = Write("v2.mod", Mod(2, Record("_root_0", 32, 0xAA)));
            // A rejected mod still ends with the completion box, and the archive stays byte for
            // byte the same.
            Assert.Equal(new[] { "不支持此版本MOD文件", "导入MOD完成" }, RunMain(archive, other));
            Assert.Equal(Archive(), File.ReadAllBytes(archive));

            byte[] cut = Mod(1, Record("_root_0", 32, 0xAA));
            // Dropping the last byte leaves the data count larger than what remains, so reading
            // fails and no record applies.
            string broken = Write("cut.mod", cut.Take(cut.Length - 1).ToArray());
            Assert.Equal(new[] { "MOD文件格式错误", "导入MOD完成" }, RunMain(archive, broken));
            Assert.Equal(Archive(), File.ReadAllBytes(archive));

            // 31 bytes against a 32-byte chunk fails the exact-length rule.
            string wrongSize = Write("size.mod", Mod(1, Record("_root_0", 31, 0xAA)));
            Assert.Equal(new[] { "_root_0 导入失败：文件大小不符", "导入MOD完成" }, RunMain(archive, wrongSize));
            Assert.Equal(Archive(), File.ReadAllBytes(archive));

            // A record whose key is not in the archive is reported; the records after it still apply.
            string unknown = Write("key.mod", Mod(1, Record("_root_9", 32, 0xCC), Record("_root_0", 32, 0xAA)));
            Assert.Equal(new[] { "_root_9 导入失败：找不到数据块", "导入MOD完成" }, RunMain(archive, unknown));
            byte[] expected = Archive();
            Array.Copy(Enumerable.Repeat((byte)0xAA, 32).ToArray(), 0, expected, 0x20, 32);
            Assert.Equal(expected, File.ReadAllBytes(archive));
        }

        [Fact]
        public void ExportsAPlainChunkAndSavesTheWholeArchiveAsAnotherFile()
        {
            string archive = Write("a.bin", Archive()), exported = Path.Combine(dir, "plain.bin"), copy = Path.Combine(dir, "copy.bin");
            var mgr = new SAN12TEXMOD.BINFMGR(archive);
            // Nodes[0] is the plain chunk, being the first non-empty entry.
            var plain = (SAN12TEXMOD.LTNODE)mgr.RootNode.Nodes[0];
            mgr.ExportFile(plain, exported);
            Assert.Equal(Archive().Skip(0x20).Take(32), File.ReadAllBytes(exported));

            mgr.ReplaceFile(plain, Write("new.bin", Enumerable.Repeat((byte)0xAA, 32).ToArray()));
            mgr.Save(copy);
            // Close releases the unshared lock taken by File.Open, so the archive can be read
            // below.
            mgr.Close();
            byte[] expected = Archive();
            Array.Copy(Enumerable.Repeat((byte)0xAA, 32).ToArray(), 0, expected, 0x20, 32);
            Assert.Equal(expected, File.ReadAllBytes(copy));
            Assert.Equal(Archive(), File.ReadAllBytes(archive));
        }
    }
}
