/*
 * Command-line entry point. It takes a bin file and a mod file, both of which must exist, applies
 * the mod's records to the bin file in place, and reports each outcome in a message box.
 */
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace SAN12MODINJECTER
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length!=2)
                MessageBox.Show("参数错误");
            else if (!File.Exists(args[0]))
                MessageBox.Show("找不到：" + args[0]);
            else if (!File.Exists(args[1]))
                MessageBox.Show("找不到：" + args[1]);
            else
            {
                SAN12TEXMOD.BINFMGR pmgr = new SAN12TEXMOD.BINFMGR(args[0]);
                pmgr.ImpMod(args[1]);
                // Save writes into the file that the manager keeps open, so Close must come after
                // it.
                pmgr.Save();
                pmgr.Close();
                MessageBox.Show("导入MOD完成");
            }
        }
    }
}
