using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic;
using Xunit;

namespace SAN12TEXMOD.Tests
{
    public class FontTests
    {
        const string Chars = "亜唖娃阿";

        // The font file: count, the Shift-JIS codes second byte first, then a block and a glyph per
        // character at 20, 24 and 64 px. Character i's glyph bytes are all 0x3A + i.
        static byte[] FontFile()
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(Chars.Length);
            foreach (char c in Chars) w.Write(Encoding.GetEncoding("shift_jis").GetBytes(c.ToString()).Reverse().ToArray());
            foreach (int[] sizes in new[] { new[] { 18600, 200 }, new[] { 26784, 288 }, new[] { 190464, 2048 } })
            {
                w.Write(Enumerable.Repeat((byte)0x5A, sizes[0]).ToArray());
                for (int i = 0; i < Chars.Length; i++) w.Write(Enumerable.Repeat((byte)(0x3A + i), sizes[1]).ToArray());
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static S12FONT Open(byte[] font, string table)
        {
            return new S12FONT(font, Encoding.UTF8.GetBytes(table), VbStrConv.None);
        }

        // The gray levels of a glyph's pixels at each of the three sizes.
        static byte[] Glyphs(S12FONT font, int i)
        {
            return new[] { font.GetF20(i), font.GetF24(i), font.GetF64(i) }
                .SelectMany(b => Enumerable.Range(0, b.Width * b.Height).Select(p => b.GetPixel(p % b.Width, p / b.Width).G)).ToArray();
        }

        static S12FONT Rebuilt(string table, List<int> phases)
        {
            S12FONT font = Open(FontFile(), table);
            font.buifnt = new Font("WenQuanYi Zen Hei", 12);
            font.Md = phases.Add;
            font.ReBuild();
            return font;
        }

        [Fact]
        public void ListsCharactersAndPreviewsTheirGlyphs()
        {
            S12FONT font = Open(FontFile(), "");
            Assert.Equal(Chars.Select(c => c.ToString()), font.GetCharList());
            Assert.Equal(new Size(20, 20), font.GetF20(1).Size);
            Assert.Equal(new Size(24, 24), font.GetF24(1).Size);
            Assert.Equal(new Size(64, 64), font.GetF64(1).Size);
            // 0x3B: the low nibble is the even pixel, the high nibble the odd one.
            Assert.Equal(new[] { 0xB0, 0x30 }, new[] { font.GetF64(1).GetPixel(62, 63).G, font.GetF64(1).GetPixel(63, 63).G }.Select(g => (int)g));
        }

        [Fact]
        public void RebuildDrawsEachCharacterThroughTheTable()
        {
            var phases = new List<int>();
            // 亜 is drawn as 唖; the line of four characters is not a table line, so 娃 stays itself.
            S12FONT font = Rebuilt("亜=唖\n娃==阿\n", phases);
            Assert.Equal(Enumerable.Range(0, 3 * Chars.Length), phases);
            Assert.Equal(Glyphs(font, 1), Glyphs(font, 0));
            Assert.NotEqual(Glyphs(font, 3), Glyphs(font, 2));
            foreach (int i in new[] { 0, 2, 3 })
            {
                Assert.Contains(Glyphs(font, i), g => g != 0);
                Assert.NotEqual(Glyphs(Open(FontFile(), ""), i), Glyphs(font, i));
            }
        }

        [Fact]
        public void SavesTheRebuiltGlyphs()
        {
            S12FONT font = Rebuilt("", new List<int>());
            string file = Path.GetTempFileName();
            font.Save(file);
            byte[] saved = File.ReadAllBytes(file);
            File.Delete(file);
            Assert.Equal(FontFile().Length, saved.Length);
            S12FONT again = Open(saved, "");
            for (int i = 0; i < Chars.Length; i++) Assert.Equal(Glyphs(font, i), Glyphs(again, i));
        }
    }
}
