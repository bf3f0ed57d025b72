using System;
using System.IO;
using System.Linq;
using EasyPak;
using Xunit;

namespace Dungeon.Tests
{
    public class EasyPakTests
    {
        [Fact]
        public void PackedFilesReadBackByName()
        {
            // Pack from a work folder as the content build does (names relative to it), into the test's folder
            string work = Path.Combine(Path.GetTempPath(), "pak" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(work, "Menu"));
            File.WriteAllBytes(Path.Combine(work, "Menu", "Logo.xnb"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(work, "blank.xnb"), new byte[] { 9 });
            string pakName = "t" + Guid.NewGuid().ToString("N") + ".pak";
            string pakPath = Path.Combine(AppContext.BaseDirectory, pakName);
            string old = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(work);
                PakFile pak = new PakFile(pakPath);
                pak.AddFile("Menu/Logo.xnb");
                pak.AddFile("blank.xnb");
                pak.Save();
            }
            finally { Directory.SetCurrentDirectory(old); }

            PakFile read = PakFile.Read(pakName);
            Assert.Equal(new[] { "blank.xnb", "menu\\logo.xnb" }, read.Select(e => e.FileName).OrderBy(n => n));
            Assert.Equal(3, read["menu/logo.xnb"].Size);
            Assert.Null(read["menu/missing.xnb"]);
            File.Delete(pakPath);
            Directory.Delete(work, true);
        }
    }
}
