/*
 * Declares the chunk kinds, 32-bit header tag values and the interfaces that binary chunk types
 * implement to read, write, replace, export and apply MOD changes.
 */
using System.Collections.Generic;
using System.IO;

namespace SAN12TEXMOD
{
    enum HEADTAG : uint
    {
        ST12 = 0x53543132,
        LZP2 = 0x4C5A5032,
        LINK = 0x4C494E4B,
        GT1G = 0x47543147,
        AIMG = 0x41494D47
    }
    /// <summary>
    /// Lists IMG and COMMON in addition to the five header tags.
    /// </summary>
    enum BINCHUNKTYPE
    {
       ST12,LZP2,LINK,GT1G,AIMG,IMG,COMMON
    }

    interface IHasIMG
    {
        System.Drawing.Bitmap GetImg();
    }

    struct CNODEINFO
    {
        public int offset;
        public int len;
    }

    interface IBinCHUNK
    {
        byte[] getData();
        void WriteData(BinaryWriter w);
        void Replace(string fname);
        BINCHUNKTYPE ChunkType { get; }
        string KEY { get; }
        void Export(string sname);
        void ADDMOD(List<MODCHUNK> lmds);
        void ApplayMOD(MODCHUNK lmd);
    }
}
