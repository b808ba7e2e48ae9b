/*
 * Tests the static GlobalVars folder scan: each test points it at a fresh temporary folder,
 * creates files spaced in time, and compares the resulting list with the expected order.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Kioskl.Tests
{
    // GlobalVars is static; tests in one class never run in parallel.
    public class GlobalVarsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "kioskl-" + Guid.NewGuid());

        public GlobalVarsTests()
        {
            Directory.CreateDirectory(folder);
            // xUnit builds one instance per test, so resetting the shared static state keeps
            // earlier tests' files out.
            GlobalVars.imageFolder = folder;
            GlobalVars.images.Clear();
            GlobalVars.imagesAll.Clear();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Make(string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "");
            // Gives each file a distinct timestamp so newest-first order is unambiguous.
            Thread.Sleep(30);
            return path;
        }

        [Fact]
        public void FolderScanKeepsPicturesNewestFirst()
        {
            string a = Make("a.jpg");
            Make("notes.txt");
            string b = Make("b.PNG");
            Make("noext");
            string c = Make("c.Bmp");
            Make("d.gif");

            // Expects jpg, png and bmp matched regardless of case, with txt, gif and extensionless
            // files left out.
            Assert.Equal(new[] { c, b, a }, GlobalVars.getFilesSorted());
        }

        [Fact]
        public void RescanAppendsOnlyNewPicturesAfterEarlierOnes()
        {
            string a = Make("a.jpg");
            string b = Make("b.jpg");
            string c = Make("c.jpg");
            GlobalVars.fillImages();
            string d = Make("d.jpg");
            string e = Make("e.jpg");
            GlobalVars.fillImages();

            // The second scan's new files, newest first, follow the first scan's without repeats.
            Assert.Equal(new[] { c, b, a, e, d }, GlobalVars.imagesAll.ToArray());
            Assert.Empty(GlobalVars.images);
        }
    }
}
