/*
 * Checks the archive library end to end: a disk folder is walked into a FolderTree, its file
 * leaves are put into wfs and saved under a password, then the archive is loaded, rebuilt as a
 * tree and read back byte for byte. xunit builds a new instance for each test, so each test gets
 * its own temp folder from the constructor, and Dispose removes it, while the static wfs state
 * carries over from test to test.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace WFS_Commander.Tests
{
    /// <summary>
    /// Goes through wfs.cs and FolderTree as MainWindow joins them. The library holds one list,
    /// so every test that calls it stays in this class, whose tests xunit runs one at a time.
    /// </summary>
    public class ArchiveTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid per instance keeps the tests' archive files apart.
        /// </summary>
        readonly string temp = Path.Combine(Path.GetTempPath(), "wfs-tests-" + Guid.NewGuid());

        public ArchiveTests()
        {
            Directory.CreateDirectory(Path.Combine(temp, "docs", "sub"));
            System.IO.File.WriteAllText(Path.Combine(temp, "docs", "a.txt"), "первый файл");
            // i*i cut to a byte repeats every 256 values, so the 200000 bytes are very regular and
            // a packed size below the original can be expected.
            System.IO.File.WriteAllBytes(Path.Combine(temp, "docs", "sub", "b.bin"), Enumerable.Range(0, 200000).Select(i => (byte)(i * i)).ToArray());
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// What "Добавить папку" does: subfolders first, each file under the path that starts at
        /// the chosen folder's own name, with Windows separators.
        /// </summary>
        static void AddFolder(FolderTree ft, DirectoryInfo dir, DirectoryInfo di)
        {
            foreach (DirectoryInfo sub in di.GetDirectories())
                AddFolder(ft, dir, sub);
            foreach (FileInfo fI in di.GetFiles())
            {
                // Cutting at FullName length minus Name length keeps the chosen folder's own name.
                // For ".../docs" and ".../docs/sub/b.bin" this gives "docs/sub/b.bin", then
                // "docs\sub\b.bin". Convert.ToInt32 throws for files over int.MaxValue bytes.
                string path = fI.FullName.Substring(dir.FullName.Length - dir.Name.Length).Replace(Path.DirectorySeparatorChar, '\\');
                // -1 stands where OpenTree passes the entry's index in the loaded archive.
                ft.Add(path, fI.FullName, Convert.ToInt32(fI.Length), 0, -1);
            }
        }

        /// <summary>
        /// What "Упаковать" does before its save: PutFolderToWfs.
        /// </summary>
        static void PutTree(FolderElement fe)
        {
            foreach (FolderElement folder in fe.child)
            {
                // A zero realSize is what marks a folder here; anything else is put with its tree
                // path and source file.
                if (folder.realSize == 0)
                    PutTree(folder);
                else
                    wfs.Put(folder.name, folder.internalPath, folder.fullname);
            }
        }

        /// <summary>
        /// What "Открыть" does after a successful Load.
        /// </summary>
        static FolderTree OpenTree()
        {
            File[] files = Enumerable.Range(0, wfs.GetFilesCount()).Select(wfs.GetFileIn).ToArray();
            FolderTree ft = new FolderTree();
            for (int c = 0; c < files.Length; c++)
                ft.Add(files[c].path, "", files[c].size, files[c].packSize, c);
            return ft;
        }

        static string[] Files(FolderElement fe)
        {
            // ".." entries are skipped and folders are flattened depth-first, each file as
            // "internalPath size".
            return fe.child.Where(f => f.name != "..").SelectMany(f => f.realSize == 0 ? Files(f) : new[] { f.internalPath + " " + f.realSize }).ToArray();
        }

        string Pack(string password)
        {
            FolderTree ft = new FolderTree();
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(temp, "docs"));
            AddFolder(ft, dir, dir);
            PutTree(ft.FileSystem);
            string archive = Path.Combine(temp, "docs.wfs");
            Assert.True(wfs.Save(archive, password));
            return archive;
        }

        void AssertExtracts(FolderTree ft)
        {
            Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(temp, "docs", "a.txt")), wfs.Get("\\docs\\a.txt"));
            Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(temp, "docs", "sub", "b.bin")), wfs.Get("\\docs\\sub\\b.bin"));
            // The order follows AddFolder's subfolders-first walk. 21 is the UTF-8 length of
            // "первый файл": ten Cyrillic letters at two bytes each, plus one space.
            Assert.Equal(new[] { "\\docs\\sub\\b.bin 200000", "\\docs\\a.txt 21" }, Files(ft.FileSystem));
        }

        [Fact]
        public void PackOpenAndExtractGiveTheOriginalFiles()
        {
            string archive = Pack("пароль");
            Assert.True(wfs.Load(archive, "пароль"));

            Assert.Equal(2, wfs.GetFilesCount());
            File b = wfs.GetFileIn(0);
            // Index 0 is b.bin because subfolders were added before files.
            Assert.Equal(("b.bin", "\\docs\\sub\\b.bin", 200000), (b.name, b.path, b.size));
            Assert.InRange(b.packSize, 1, 199999);
            File a = wfs.GetFileIn(1);
            Assert.Equal(("a.txt", "\\docs\\a.txt", 21), (a.name, a.path, a.size));
            AssertExtracts(OpenTree());
        }

        [Fact]
        public void RepackingAnOpenedArchiveTakesTheDataFromIt()
        {
            Assert.True(wfs.Load(Pack("первый"), "первый"));
            FolderTree ft = OpenTree();
            // OpenTree passes an empty source path, so this save must draw each file's data from
            // the loaded archive; the count staying at 2 shows that no entry was doubled.
            PutTree(ft.FileSystem);
            string second = Path.Combine(temp, "second.wfs");
            Assert.True(wfs.Save(second, "второй"));
            Assert.Equal(2, wfs.GetFilesCount());

            Assert.True(wfs.Load(second, "второй"));
            AssertExtracts(OpenTree());
        }

        [Fact]
        public void OpeningWithTheWrongPasswordFails()
        {
            string archive = Path.Combine(temp, "other.wfs");
            // This test puts nothing of its own; it only checks that another password, or null, is
            // refused.
            Assert.True(wfs.Save(archive, "верный"));
            Assert.False(wfs.Load(archive, "неверный"));
            Assert.False(wfs.Load(archive, null));
        }
    }
}
