/*
 * Builds a two-level tree in a temporary folder, with a.stl at the top and b.stl in sub. It copies
 * the tree to a folder that does not exist yet and checks the copy's content and file listing.
 */
using System.IO;
using System.Linq;
using Nordeno.IO;
using Xunit;

namespace Print3d.Tests
{
    public class DirectoryExTests
    {
        [Fact]
        public void CopiesAndListsATree()
        {
            string source = DirectoryEx.CreateTemporary();
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.stl"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.stl"), "b");
            string target = Path.Combine(DirectoryEx.CreateTemporary(), "copy");

            DirectoryEx.Copy(source, target, new CopyDirectoryOptions { Overwrite = false });

            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.stl")));
            // With the recursive flag the pattern matches both a.stl and sub/b.stl; without it,
            // only the top-level a.stl.
            Assert.Equal(2, DirectoryEx.BuildFileList(new[] { Path.Combine(target, "*.stl") }, true).Count());
            Assert.Single(DirectoryEx.BuildFileList(new[] { Path.Combine(target, "*.stl") }, false));
            // Copy already created target, so CreateOnce reports AlreadyExists instead of creating
            // it.
            Assert.Equal(CreateDirectoryResult.AlreadyExists, DirectoryEx.CreateOnce(target));
        }
    }
}
