using System.IO;
using week_json_maker;
using Xunit;

namespace week_json_maker.Tests
{
    public class MoveTests
    {
        [Fact]
        public void MissingSourceThrows()
        {
            var missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var e = Assert.Throws<DirectoryNotFoundException>(() => Program.Move(missing, missing + "-target"));
            Assert.Equal("Source directory couldn't be found.", e.Message);
        }

        [Fact]
        public void SameSourceAndTargetThrowsAndKeepsFiles()
        {
            var dir = Directory.CreateTempSubdirectory("Move").FullName;
            File.WriteAllText(Path.Combine(dir, "Inst.ogg"), "audio");
            Assert.Throws<IOException>(() => Program.Move(dir, dir));
            Assert.True(File.Exists(Path.Combine(dir, "Inst.ogg")));
            Directory.Delete(dir, true);
        }
    }
}
