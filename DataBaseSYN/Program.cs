/*
 * Prints the licence status: stores the hardware ID, checks the licence ID given as the first
 * argument, and runs CheckValidity when there is no argument or that check fails.
 */
using System;

namespace DataBaseSYN
{
    static class Program
    {
        /// <summary>
        /// 程序入口：取机器码，检查许可（参数为许可ID），输出许可信息
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            keyInfo.DiskID_Local = DES.GetHardwareID();
            if (args.Length == 0 || !DES.GetInfo(int.Parse(args[0]), "info"))
                DES.CheckValidity();
            // Writing no byte order mark means the output starts directly with the text.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            Console.WriteLine(keyInfo.strDate);
        }
    }
}
