/*
 * Lists the partitions in a GUID Partition Table dump. The whole file is turned into an uppercase
 * hex string, and a fixed number of leading bytes is skipped to reach the entry array. Each
 * 128-byte entry is then read at fixed hex offsets for its first LBA, last LBA and name. The
 * second argument picks the skip: 8192 bytes for gptufsread, 1024 for gptemmcread. The process
 * ends through Environment.Exit in Usage or Exit rather than by returning from Main.
 */
using System;
using System.IO;

namespace ptanalyzer
{
    class Program
    {
        static int Main(string[] args)
        {
            string data = "";
            // Exactly two arguments are needed, the dump path and a mode; anything else prints
            // usage, and Usage itself ends the process with code 1.
            if (args.Length != 2 || !File.Exists(args[0]))
            {
                Usage();
                return 1;
            }
            if (args[1] == "gptufsread")
            {
                string s = "";
                // Arrays hold 129 slots so entries are indexed 1 to 128 directly; slot 0 stays
                // unused.
                string[] gpt_start = new string[129]; int[] gptn_start = new int[129];
                string[] gpt_end = new string[129]; int[] gptn_end = new int[129];
                string[] gpt_name_hex = new string[129]; string[] gptn_name = new string[129]; int[] gptn_size = new int[129];
                using (FileStream stream = new FileStream(args[0], FileMode.Open, FileAccess.Read))
                {
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    foreach (byte b in bytes)
                    {
                        // Each byte becomes two hex characters, so every hex offset below is twice
                        // the byte offset.
                        data += b.ToString("X2");
                    }
                    // 16384 hex characters skip 8192 bytes, where the entry array begins when two
                    // 4096-byte sectors precede it; each entry then spans 256 hex characters.
                    s = data.Substring(16384, data.Length - 16384);
                    for (int i = 1; i <= 128; i++)
                    {
                        // Bytes 32 to 39 of the entry hold the first LBA little-endian; taking hex
                        // pairs from 78 down to 64 reverses them, so bytes 22 00 00 00 00 00 00 00
                        // give 0000000000000022, which parses as 34.
                        gpt_start[i] = s.Substring(78 + 256 * (i - 1), 2) + s.Substring(76 + 256 * (i - 1), 2) + s.Substring(74 + 256 * (i - 1), 2) + s.Substring(72 + 256 * (i - 1), 2) + s.Substring(70 + 256 * (i - 1), 2) + s.Substring(68 + 256 * (i - 1), 2) + s.Substring(66 + 256 * (i - 1), 2) + s.Substring(64 + 256 * (i - 1), 2);
                        gptn_start[i] = (int)(Convert.ToInt64(gpt_start[i], 16));
                        // A zero first LBA marks the first empty entry; i is stepped back so the
                        // total counts only filled entries, then the process exits, with code 1
                        // through Usage when none were found.
                        if (gptn_start[i] == 0)
                        {
                            i -= 1;
                            Console.WriteLine("[Total] " + i.ToString());
                            if (i == 0)
                            {
                                Usage();
                            }
                            else
                            {
                                Console.WriteLine("Analysis completed.");
                                Exit();
                            }
                        }
                        // Bytes 40 to 47 hold the last LBA, reassembled the same way.
                        gpt_end[i] = s.Substring(94 + 256 * (i - 1), 2) + s.Substring(92 + 256 * (i - 1), 2) + s.Substring(90 + 256 * (i - 1), 2) + s.Substring(88 + 256 * (i - 1), 2) + s.Substring(86 + 256 * (i - 1), 2) + s.Substring(84 + 256 * (i - 1), 2) + s.Substring(82 + 256 * (i - 1), 2) + s.Substring(80 + 256 * (i - 1), 2);
                        gptn_end[i] = (int)(Convert.ToInt64(gpt_end[i], 16));
                        // The last LBA is inclusive, so start 34 and end 1057 give 1024 sectors.
                        gptn_size[i] = (gptn_end[i] - gptn_start[i] + 1);
                        gpt_name_hex[i] = "";
                        for (int k = 0; k < 36; k++)
                        {
                            // The name is UTF-16LE at byte 56, four hex characters per character;
                            // only each low byte is kept, a zero low byte ends the name, and at
                            // most 36 characters are read.
                            string char_hex = s.Substring(112 + 4 * k + 256 * (i - 1), 2);
                            if (char_hex == "00") { break; }
                            gpt_name_hex[i] += char_hex;
                        }
                        gptn_name[i] = System.Text.Encoding.ASCII.GetString(HexToBytes(gpt_name_hex[i]));
                        Console.WriteLine("[" + i.ToString() + "] " + gptn_name[i] + " " + gptn_start[i].ToString() + " " + gptn_end[i].ToString() + " " + gptn_size[i].ToString());
                    }
                    // Reached only when all 128 entries have a nonzero start.
                    Exit();
                }
            }
            if (args[1] == "gptemmcread")
            {
                string s = "";
                string[] gpt_start = new string[129]; int[] gptn_start = new int[129];
                string[] gpt_end = new string[129]; int[] gptn_end = new int[129];
                string[] gpt_name_hex = new string[129]; string[] gptn_name = new string[129]; int[] gptn_size = new int[129];
                using (FileStream stream = new FileStream(args[0], FileMode.Open, FileAccess.Read))
                {
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    foreach (byte b in bytes)
                    {
                        data += b.ToString("X2");
                    }
                    // 2048 hex characters skip 1024 bytes, the entry array position when two
                    // 512-byte sectors precede it; parsing below matches the other branch.
                    s = data.Substring(2048, data.Length - 2048);
                    for (int i = 1; i <= 128; i++)
                    {
                        gpt_start[i] = s.Substring(78 + 256 * (i - 1), 2) + s.Substring(76 + 256 * (i - 1), 2) + s.Substring(74 + 256 * (i - 1), 2) + s.Substring(72 + 256 * (i - 1), 2) + s.Substring(70 + 256 * (i - 1), 2) + s.Substring(68 + 256 * (i - 1), 2) + s.Substring(66 + 256 * (i - 1), 2) + s.Substring(64 + 256 * (i - 1), 2);
                        gptn_start[i] = (int)(Convert.ToInt64(gpt_start[i], 16));
                        if (gptn_start[i] == 0)
                        {
                            i -= 1;
                            Console.WriteLine("[Total] " + i.ToString());
                            if (i == 0)
                            {
                                Usage();
                            }
                            else
                            {
                                Console.WriteLine("Analysis completed.");
                                Exit();
                            }
                        }
                        gpt_end[i] = s.Substring(94 + 256 * (i - 1), 2) + s.Substring(92 + 256 * (i - 1), 2) + s.Substring(90 + 256 * (i - 1), 2) + s.Substring(88 + 256 * (i - 1), 2) + s.Substring(86 + 256 * (i - 1), 2) + s.Substring(84 + 256 * (i - 1), 2) + s.Substring(82 + 256 * (i - 1), 2) + s.Substring(80 + 256 * (i - 1), 2);
                        gptn_end[i] = (int)(Convert.ToInt64(gpt_end[i], 16));
                        gptn_size[i] = (gptn_end[i] - gptn_start[i] + 1);
                        gpt_name_hex[i] = "";
                        for (int k = 0; k < 36; k++)
                        {
                            string char_hex = s.Substring(112 + 4 * k + 256 * (i - 1), 2);
                            if (char_hex == "00") { break; }
                            gpt_name_hex[i] += char_hex;
                        }
                        gptn_name[i] = System.Text.Encoding.ASCII.GetString(HexToBytes(gpt_name_hex[i]));
                        Console.WriteLine("[" + i.ToString() + "] " + gptn_name[i] + " " + gptn_start[i].ToString() + " " + gptn_end[i].ToString() + " " + gptn_size[i].ToString());
                    }
                    Exit();
                }
            }
            // Any other mode prints usage and exits with code 1.
            Usage();
            return 1;
        }
        /// <summary>
        /// Turns each pair of hex characters into one byte; an empty string gives an empty array.
        /// </summary>
        static byte[] HexToBytes(string hex) { int l = hex.Length / 2; byte[] b = new byte[l]; for (int i = 0; i < l; i++) b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16); return b; }
        static int Usage() { Console.WriteLine("ptanalyzer by 酷安@示例用户 2024.2.12\n使用方法:\nptanalyzer.exe 分区表文件路径 [gptufsread gptemmcread]"); System.Environment.Exit(1); return 1; }
        /// <summary>
        /// Ends the process with code 0, so no caller continues after it.
        /// </summary>
        static int Exit() { System.Environment.Exit(0); return 0; }
    }
}
