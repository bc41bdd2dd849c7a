/*
 * Drives FolderTree's browsing through its public calls. Select with an index enters a folder,
 * leaves the view unchanged on a file, or goes up through the ".." entry that heads every non-root
 * listing. Add puts a bare name into the current folder.
 */
using System.Linq;
using Xunit;

namespace WFS_Commander.Tests
{
    public class FolderTreeTests
    {
        /// <summary>
        /// Paths as "Добавить папку" produces them for a chosen folder "docs".
        /// </summary>
        static FolderTree DocsTree()
        {
            FolderTree ft = new FolderTree();
            ft.Add("docs\\a.txt", "/in/docs/a.txt", 3, 0, -1);
            ft.Add("docs\\sub\\b.txt", "/in/docs/sub/b.txt", 4, 0, -1);
            return ft;
        }

        [Fact]
        public void BrowsingEntersFoldersStaysOnFilesAndGoesBackUp()
        {
            FolderTree ft = DocsTree();
            ft.Select(0);
            // Paths added without a leading backslash are expected to get one in internalPath.
            Assert.Equal(new[] { "..", "\\docs\\a.txt", "\\docs\\sub" }, ft.GetChilds().Select(f => f.internalPath));

            ft.Select(1);
            Assert.Equal(new[] { "..", "a.txt", "sub" }, ft.GetChilds().Select(f => f.name));

            ft.Select(2);
            Assert.Equal(new[] { "..", "\\docs\\sub\\b.txt" }, ft.GetChilds().Select(f => f.internalPath));

            // Two steps up from sub reach the root, which has no ".." entry.
            ft.Select(0);
            ft.Select(0);
            Assert.Equal(new[] { "docs" }, ft.GetChilds().Select(f => f.name));
        }

        [Fact]
        public void AFolderEntryOfAnArchiveLeadsBackUp()
        {
            FolderTree ft = new FolderTree();
            // A trailing-backslash path of size 0 is an archive's folder entry and must not appear
            // as an extra child.
            ft.Add("\\docs\\", "", 0, 0, 0);
            ft.Add("\\docs\\a.txt", "", 3, 2, 1);
            ft.Select(0);
            Assert.Equal(new[] { "..", "a.txt" }, ft.GetChilds().Select(f => f.name));
            ft.Select(0);
            Assert.Equal(new[] { "docs" }, ft.GetChilds().Select(f => f.name));
        }

        [Fact]
        public void AddingAFileGoesIntoTheCurrentFolderOnce()
        {
            FolderTree ft = DocsTree();
            ft.Select(0);
            Assert.True(ft.Add("c.txt", "/in/c.txt", 5, 0, -1));
            Assert.Equal("\\docs\\c.txt", ft.getChild(3).internalPath);
            Assert.False(ft.Add("c.txt", "/in/other/c.txt", 6, 0, -1));
            // Count covers "..", a.txt, sub and c.txt, so the refused duplicate added nothing.
            Assert.Equal(4, ft.Count);
        }
    }
}
