/*
 * Runs the program's entry point end to end on a throwaway tree and checks three files it writes
 * into source: ClassB_Signature.h, Sources.lnt and source_makefile. The constructor builds root
 * with a makefile template, a settings file, two C files, one assembly file and two headers under
 * inc, then runs the program once. Each test only reads the results, and Dispose removes the tree.
 * xUnit creates a new instance for each test, so every test gets its own tree and its own run.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Regenerate;
using Xunit;

namespace Regenerate.Tests
{
    /// <summary>
    /// Runs the program's own entry point from &lt;tree&gt;/tools/Utilities on a small tree built per test.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        static readonly string[] Before = { "# template head", "CC = gcc" };
        static readonly string[] Between = { "", "%.obj : %.c" };
        static readonly string[] After = { "# template tail" };

        readonly string root = Path.Combine(Path.GetTempPath(), "regen-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "inc"));
            Directory.CreateDirectory(Path.Combine(root, "tools", "Utilities"));
            File.WriteAllLines(Path.Combine(root, "makefile_template.dat"),
                Before.Append("@Objects@").Concat(Between).Append("@Depends").Concat(After));
            File.WriteAllText(Path.Combine(root, "project_specific_settings"), "MCU = test\n");
            File.WriteAllText(Path.Combine(source, "main.c"), "#include \"board.h\"\n#include <stdio.h>\nint main(void) { return 0; }\n");
            // util.c names CLASS_B on its @defgroup line, but startup.s names it only on a later
            // line; the signature test expects util.c and board.h to be listed, and neither
            // startup.s nor main.c.
            File.WriteAllText(Path.Combine(source, "util.c"), "/** @defgroup UTIL CLASS_B checks */\n#include \"clock.h\"\n");
            File.WriteAllText(Path.Combine(source, "startup.s"), "; @defgroup STARTUP\n; CLASS_B is named on another line\n#include \"board.h\"\n");
            File.WriteAllText(Path.Combine(source, "inc", "board.h"), "/* @defgroup BOARD CLASS_B */\n#include \"clock.h\"\n");
            File.WriteAllText(Path.Combine(source, "inc", "clock.h"), "void clock_init(void);\n");
            Run();
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        void Run()
        {
            string saved = Directory.GetCurrentDirectory();
            // The run starts two levels below root, and the old directory is restored in finally,
            // because the current directory is process-wide.
            Directory.SetCurrentDirectory(Path.Combine(root, "tools", "Utilities"));
            try
            {
                // Main gets an empty argument array; any exception it throws arrives wrapped in a
                // TargetInvocationException.
                typeof(FileDescriptor).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
            }
        }

        /// <summary>
        /// Expected listing line: uppercase hex SHA-256 of the file's raw bytes, then the bare file
        /// name.
        /// </summary>
        static string HashLine(string path)
        {
            return "//  SHA256: " + Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))) + " " + Path.GetFileName(path);
        }

        [Fact]
        public void ClassBSignatureListsSettingsThenMarkedFilesAndHashesThoseLines()
        {
            string source = Path.Combine(root, "source");
            string[] lines = File.ReadAllLines(Path.Combine(source, "ClassB_Signature.h"));
            string[] listed = lines.Where(l => l.StartsWith("//  SHA256: ")).ToArray();

            // The settings file must come first; the marked files follow in file-system order, so
            // both sides are sorted before comparing.
            Assert.Equal(HashLine(Path.Combine(root, "project_specific_settings")), listed[0]);
            string[] marked = { HashLine(Path.Combine(source, "util.c")), HashLine(Path.Combine(source, "inc", "board.h")) };
            Assert.Equal(marked.OrderBy(l => l), listed.Skip(1).OrderBy(l => l));

            // The overall hash covers every listed line, each followed by Environment.NewLine and
            // encoded as UTF-8; the same 32 bytes must appear once as hex text and once as a brace
            // list of 0xNN values.
            byte[] overall = SHA256.HashData(Encoding.UTF8.GetBytes(string.Concat(listed.Select(l => l + Environment.NewLine))));
            Assert.Contains("// System SHA256: " + Convert.ToHexString(overall), lines);
            Assert.Contains("#define CLASSB_SIGNATURE {" + string.Join(",", overall.Select(b => "0x" + b.ToString("X2"))) + "};", lines);
            Assert.False(File.Exists(Path.Combine(source, "ClassB_Signature.txt")));
        }

        [Fact]
        public void SourcesLntHoldsOnlyTheCFiles()
        {
            string source = Path.Combine(root, "source");
            // Only .c files appear, as full paths, so startup.s and the headers must be absent.
            string[] expected = { Path.Combine(source, "main.c"), Path.Combine(source, "util.c") };
            Assert.Equal(expected.OrderBy(l => l), File.ReadAllLines(Path.Combine(source, "Sources.lnt")).OrderBy(l => l));
        }

        [Fact]
        public void SourceMakefileFillsTheTemplateWithObjectsAndRules()
        {
            string source = Path.Combine(root, "source");
            string board = Path.Combine(source, "inc", "board.h");
            string clock = Path.Combine(source, "inc", "clock.h");
            // main.c reaches clock.h through board.h, while stdio.h has no file in the tree and is
            // not expected.
            var rules = new System.Collections.Generic.Dictionary<string, string[]>
            {
                ["main.obj"] = new[] { "main.obj : " + Path.Combine(source, "main.c") + " \\", "  " + board + " \\", "  " + clock + " \\" },
                ["util.obj"] = new[] { "util.obj : " + Path.Combine(source, "util.c") + " \\", "  " + clock + " \\" },
                ["startup.obj"] = new[] { "startup.obj : " + Path.Combine(source, "startup.s") + " \\", "  " + board + " \\", "  " + clock + " \\" },
            };
            string[] written = File.ReadAllLines(Path.Combine(source, "source_makefile"));

            // The object order is the file system's: take it from the written list.
            string[] objects = written.Skip(Before.Length).Take(rules.Count)
                .Select(l => l.Replace("ALL :  ", "").Trim().TrimEnd('\\').Trim()).ToArray();
            // Before.Length skips the template head; each object line loses its ALL prefix, its
            // trailing backslash and its spaces.
            Assert.Equal(rules.Keys.OrderBy(k => k), objects.OrderBy(k => k));

            var expected = Before.ToList();
            // With three objects, the first and second lines end in a backslash and the third does
            // not.
            for (int i = 0; i < objects.Length; i++)
                expected.Add((i == 0 ? "ALL :  " : "  ") + objects[i] + (i < objects.Length - 1 ? " \\" : ""));
            expected.AddRange(Between);
            foreach (string obj in objects)
            {
                expected.AddRange(rules[obj]);
                // A line of two spaces closes each rule block.
                expected.Add("  ");
            }
            expected.AddRange(After);
            // Whole-file equality also proves that neither marker line survives in the output.
            Assert.Equal(expected, written);
        }
    }
}
