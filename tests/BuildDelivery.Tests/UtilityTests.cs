/*
 * Checks Utility.DirectoryCopy on a temporary tree: a top-level file and one two folders deep must
 * arrive at the same relative paths, and a missing source must throw DirectoryNotFoundException.
 */
using System;
using System.IO;
using BuildDelivery;
using Xunit;

namespace BuildDelivery.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void DirectoryCopy_CopiesFilesAndNestedFolders_AndFailsOnMissingSource()
        {
            string Root = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(Root, "from", "sub", "subsub"));
            File.WriteAllText(Path.Combine(Root, "from", "a.txt"), "a");
            File.WriteAllText(Path.Combine(Root, "from", "sub", "subsub", "b.txt"), "b");

            Utility.DirectoryCopy(Path.Combine(Root, "from"), Path.Combine(Root, "to"), true);

            Assert.Equal("a", File.ReadAllText(Path.Combine(Root, "to", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(Root, "to", "sub", "subsub", "b.txt")));
            Assert.Throws<DirectoryNotFoundException>(() => Utility.DirectoryCopy(Path.Combine(Root, "missing"), Path.Combine(Root, "to2"), true));
            // Cleanup runs only when every assertion above passes.
            Directory.Delete(Root, true);
        }
    }
}
