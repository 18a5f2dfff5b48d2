/*
 * Runs the built ptanalyzer.dll as a separate dotnet process on synthetic partition-table dumps in
 * temp files, then checks its output lines and exit code. Dump writes each file and Run launches
 * the program, reading stdout as UTF-8 lines. The theory covers both read modes with their sector
 * sizes; the facts cover a full 128-entry table and misuse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ptanalyzer.Tests
{
    public class ProgramTests
    {
        const string Name36 = "abcdefghijklmnopqrstuvwxyz0123456789";
        /// <summary>
        /// Expected usage text, compared line for line.
        /// </summary>
        static readonly string[] UsageLines = { "ptanalyzer by 酷安@示例用户 2024.2.12", "使用方法:", "ptanalyzer.exe 分区表文件路径 [gptufsread gptemmcread]" };

        /// <summary>
        /// Writes a whole dump: protective MBR and header sectors, then 128 entries of 128 bytes
        /// from the third sector, with the first sector, last sector and UTF-16LE name of each.
        /// </summary>
        static string Dump(int sectorSize, params (long First, long Last, string Name)[] entries)
        {
            // Entries start after two sectors, so 512-byte sectors give 1024 + 16384 = 17408
            // bytes; entries not written stay zeroed.
            byte[] dump = new byte[2 * sectorSize + 128 * 128];
            for (int i = 0; i < entries.Length; i++)
            {
                int at = 2 * sectorSize + 128 * i;
                // BitConverter writes in host byte order; first sector at offset 32, last at 40,
                // name at 56.
                BitConverter.GetBytes(entries[i].First).CopyTo(dump, at + 32);
                BitConverter.GetBytes(entries[i].Last).CopyTo(dump, at + 40);
                Encoding.Unicode.GetBytes(entries[i].Name).CopyTo(dump, at + 56);
            }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, dump);
            return path;
        }

        static (int ExitCode, string[] Lines) Run(params string[] args)
        {
            // UTF-8 decoding is needed so the non-ASCII usage lines compare correctly.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8, WorkingDirectory = AppContext.BaseDirectory };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ptanalyzer.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start)!;
            // Reading all output before WaitForExit keeps a full pipe buffer from blocking the
            // child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Empty pieces are dropped, so blank output lines never reach the assertions.
            return (process.ExitCode, output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }

        [Theory]
        [InlineData("gptufsread", 4096)]
        [InlineData("gptemmcread", 512)]
        public void ListsEachUsedEntryThenTheTotal(string mode, int sectorSize)
        {
            string dump = Dump(sectorSize, (6, 7, "boot"), (8, 263, ""), (264, 100000, Name36));

            var (exitCode, lines) = Run(dump, mode);

            // The last column is Last - First + 1: 7 - 6 + 1 = 2 and 100000 - 264 + 1 = 99737.
            Assert.Equal(new[] { "[1] boot 6 7 2", "[2]  8 263 256", "[3] " + Name36 + " 264 100000 99737", "[Total] 3", "Analysis completed." }, lines);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void FullTableListsAll128EntriesWithNoTotal()
        {
            string dump = Dump(4096, Enumerable.Range(1, 128).Select(n => ((long)n * 10, (long)n * 10 + 9, "p" + n)).ToArray());

            var (exitCode, lines) = Run(dump, "gptufsread");

            // With all 128 entries used, no total or completion line is expected.
            Assert.Equal(Enumerable.Range(1, 128).Select(n => "[" + n + "] p" + n + " " + n * 10 + " " + (n * 10 + 9) + " 10"), lines);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void BadUsePrintsUsageAndExits1()
        {
            string dump = Dump(4096, (6, 7, "boot"));
            // Each case exits 1: no arguments, a missing file, an uppercase mode name, and a table
            // with no entries.
            var cases = new (string[] Args, string[] Expected)[]
            {
                (new string[0], UsageLines),
                (new[] { dump + ".missing", "gptufsread" }, UsageLines),
                (new[] { dump, "GPTUFSREAD" }, UsageLines),
                (new[] { Dump(512), "gptemmcread" }, new[] { "[Total] 0" }.Concat(UsageLines).ToArray()),
            };
            foreach (var (args, expected) in cases)
            {
                var (exitCode, lines) = Run(args);
                Assert.Equal(expected, lines);
                Assert.Equal(1, exitCode);
            }
        }
    }
}
