/*
 * Checks how FileDescriptor.ProcessFile resolves the quoted includes of one source file against a
 * list of header paths. Each test writes small files to a fresh temporary directory through
 * Includes. Includes hands ProcessFile the first file and the sorted *.h paths, then returns the
 * bare file names of the resulting Includes, so the assertions compare names in order.
 */
using System;
using System.IO;
using System.Linq;
using Regenerate;
using Xunit;

namespace Regenerate.Tests
{
    public class FileDescriptorTests
    {
        /// <summary>
        /// files[0] is the file processed; the other entries only serve as candidate headers.
        /// </summary>
        static string[] Includes(params (string name, string text)[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), "regen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                foreach (var f in files)
                    File.WriteAllText(Path.Combine(dir, f.name), f.text);
                // Ordinal sorting makes the header order independent of the file system; the third
                // test relies on it to put gpio.h before io.h.
                string[] headers = Directory.GetFiles(dir, "*.h").OrderBy(h => h, StringComparer.Ordinal).ToArray();
                FileDescriptor fd = new FileDescriptor();
                fd.ProcessFile(Path.Combine(dir, files[0].name), headers);
                return fd.Includes.Select(i => Path.GetFileName(i.FullPath)).ToArray();
            }
            finally
            {
                // The recursive delete runs even when ProcessFile throws, so a failing test leaves
                // no directory behind.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void IncludeCycleEndsWithEachHeaderOnce()
        {
            string[] found = Includes(
                ("cycle.c", "#include \"alpha.h\"\n#include \"beta.h\"\n"),
                ("alpha.h", "#include \"beta.h\"\n"),
                ("beta.h", "#include \"alpha.h\"\n"));
            Assert.Equal(new[] { "alpha.h", "beta.h" }, found);
        }

        [Fact]
        public void IncludeMatchingNoHeaderIsLeftOut()
        {
            string[] found = Includes(
                ("plain.c", "#include <stdio.h>\n#include \"gamma.h\"\n"),
                ("gamma.h", "int g;\n"));
            Assert.Equal(new[] { "gamma.h" }, found);
        }

        [Fact]
        public void IncludeTakesTheHeaderOfThatNameNotOneEndingInIt()
        {
            // gpio.h is listed before io.h.
            string[] found = Includes(
                ("pins.c", "#include \"io.h\"\n"),
                ("gpio.h", "int p;\n"),
                ("io.h", "int i;\n"));
            Assert.Equal(new[] { "io.h" }, found);
        }
    }
}
