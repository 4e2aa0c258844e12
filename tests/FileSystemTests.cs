/*
 * Tests the "Default File System" storage component from bin/storage, giving each test its own
 * temporary folder and checking status codes, where 0 means success. A file is addressed by a
 * folder name and a file name, and it is stored under the db subfolder of the initialized
 * directory. Objects such as MatrixF and CategoryManager are saved and then loaded into new
 * instances, which the load fills in. The error test depends on call order: Initialize twice, then
 * operations on absent, unnamed or malformed files, then Terminate twice.
 */
using System.Linq;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    public class FileSystemTests
    {
        /// <summary>
        /// Each test gets storage rooted in a new temporary folder, so saved files never collide
        /// between tests. The folder comes back through the out parameter so that a test can also
        /// inspect the disk directly.
        /// </summary>
        private static IStorageComponent Storage(out string dir)
        {
            dir = Layout.TempDir();
            var storage = Layout.Component<IStorageComponent>("storage", "Default File System");
            Assert.Equal(0u, storage.Initialize(dir).Code);
            return storage;
        }

        [Fact]
        public void SavesLoadsChecksAndDeletesAFile()
        {
            string dir;
            var storage = Storage(out dir);
            bool exists;

            Assert.Equal(0u, storage.SaveFile("images", "1_s.jpg", new byte[] { 1, 2, 3 }).Code);
            Assert.Equal(0u, storage.ExistsFile("images", "1_s.jpg", out exists).Code);
            Assert.True(exists);
            // The file is found at dir/db/images/1_s.jpg, which shows that the folder argument
            // becomes a subfolder of db.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dir, "db", "images", "1_s.jpg")));
            byte[] data;
            Assert.Equal(0u, storage.LoadFile("images", "1_s.jpg", out data).Code);
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
            Assert.Equal(0u, storage.DeleteFile("images", "1_s.jpg").Code);
            Assert.Equal(0u, storage.ExistsFile("images", "1_s.jpg", out exists).Code);
            Assert.False(exists);
            Assert.Equal(0u, storage.Terminate().Code);
        }

        [Fact]
        public void SavesAndLoadsStorageObjects()
        {
            string dir;
            var storage = Storage(out dir);
            var matrix = new MatrixF(2, 3);
            matrix.Data[1, 2] = 4.5f;
            var categories = new CategoryManager();
            categories.AddCategory("Beach", 1);
            categories.AddCategory("Forest", 2);
            categories.AddIdentifier(7, 2);

            Assert.Equal(0u, storage.SaveObject("features", "blocks.dat", matrix).Code);
            Assert.Equal(0u, storage.SaveObject("categories", "categories.dat", categories).Code);
            // The targets start as a 1x1 matrix and an empty manager, so the checks below pass
            // only if loading replaces their shape and contents.
            var matrix2 = new MatrixF(1, 1);
            var categories2 = new CategoryManager();
            Assert.Equal(0u, storage.LoadObject("features", "blocks.dat", matrix2).Code);
            Assert.Equal(0u, storage.LoadObject("categories", "categories.dat", categories2).Code);

            Assert.Equal(3, matrix2.Columns);
            Assert.Equal(4.5f, matrix2.Data[1, 2]);
            Assert.Equal(new[] { "Beach", "Forest" }, categories2.CategoryList.Select(c => c.Name));
            Assert.Equal("Forest", categories2.IdentifierMap[7].Single().Name);
        }

        [Fact]
        public void ReportsErrorsItChecks()
        {
            string dir;
            var storage = Storage(out dir);
            byte[] data;

            // Storage() has already initialized this component, so a second Initialize gives 5001.
            // A load or delete of an absent file gives 5003 and leaves data null.
            Assert.Equal(5001u, storage.Initialize(dir).Code);
            Assert.Equal(5003u, storage.LoadFile("features", "missing.dat", out data).Code);
            Assert.Null(data);
            Assert.Equal(5003u, storage.DeleteFile("features", "missing.dat").Code);
            // An empty file name is refused with 5002.
            Assert.Equal(5002u, storage.SaveFile("features", "", new byte[1]).Code);
            storage.SaveFile("features", "short.dat", new byte[] { 1 });
            // A one-byte file is too short to load as a MatrixF, which gives 5004; the code of the
            // save itself is not checked. After one Terminate, a second one gives 5000.
            Assert.Equal(5004u, storage.LoadObject("features", "short.dat", new MatrixF(1, 1)).Code);
            Assert.Equal(0u, storage.Terminate().Code);
            Assert.Equal(5000u, storage.Terminate().Code);
        }
    }
}
