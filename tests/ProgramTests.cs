/*
 * Tests for Program: MoveTests calls Program.Move directly on temp folders, while RunTests builds
 * a batch, feeds the input and repo paths through a redirected console, invokes the program's
 * entry point and then inspects the repo. The RunTests constructor creates the fixture and Dispose
 * deletes the whole temp root. Those tests check moved folders, cleaned and renamed files, change
 * lists and week JSON files. The last test runs the built assembly as a separate dotnet process to
 * see how a failure is reported.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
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
            // A random name under the temp folder is assumed not to exist, so Move must fail
            // before touching the target.
            var e = Assert.Throws<DirectoryNotFoundException>(() => Program.Move(missing, missing + "-target"));
            Assert.Equal("Source directory couldn't be found.", e.Message);
        }

        [Fact]
        public void SameSourceAndTargetThrowsAndKeepsFiles()
        {
            var dir = Directory.CreateTempSubdirectory("Move").FullName;
            File.WriteAllText(Path.Combine(dir, "Inst.ogg"), "audio");
            // The source and target are the same folder, so Move must throw and leave Inst.ogg in
            // place.
            Assert.Throws<IOException>(() => Program.Move(dir, dir));
            Assert.True(File.Exists(Path.Combine(dir, "Inst.ogg")));
            Directory.Delete(dir, true);
        }
    }

    // Runs the program on a new batch in a temp folder with capitals in its path, the input under
    // a "songs" folder and the repo under a "data" folder; one class,
    // so the tests that set Console.In and Console.Out never run in parallel.
    public class RunTests : IDisposable
    {
        readonly string root = Directory.CreateTempSubdirectory("Week").FullName;
        readonly string input, repo;

        public RunTests()
        {
            input = Path.Combine(root, "songs", "In");
            repo = Path.Combine(root, "data", "Repo");
            // The mixed-case names and the stray Readme.txt and notes-normal.txt let the renaming
            // and cleaning tests see what is kept, renamed or dropped.
            foreach (var file in new[] { "songs/Bop/Inst.ogg", "songs/Bop/Voices.OGG", "songs/Bop/Readme.txt", "data/Bop/Bop-Hard.json", "data/Bop/bop-normal.json", "data/Bop/notes-normal.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(input, file)));
                File.WriteAllText(Path.Combine(input, file), "{}");
            }
            Directory.CreateDirectory(Path.Combine(repo, "_changes"));
            Directory.CreateDirectory(Path.Combine(repo, "mods", "weeks"));
        }

        public void Dispose() => Directory.Delete(root, true);

        void Run()
        {
            var (stdin, stdout) = (Console.In, Console.Out);
            // The program is expected to read the input path first and the repo path second, one
            // per line.
            Console.SetIn(new StringReader(input + "\n" + repo + "\n"));
            Console.SetOut(new StringWriter());
            // The finally block restores the real console even when the invoked entry point
            // throws.
            try { typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }); }
            finally { Console.SetIn(stdin); Console.SetOut(stdout); }
        }

        /// <summary>
        /// The names are sorted so the assertions don't depend on the file system's listing order.
        /// </summary>
        string[] Files(string dir) => Directory.GetFiles(Path.Combine(repo, "mods", dir, "bop")).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        [Fact]
        public void MovesSongAndDataFoldersIntoRepo()
        {
            Run();
            Assert.True(Directory.Exists(Path.Combine(repo, "mods", "songs", "bop")));
            Assert.True(Directory.Exists(Path.Combine(repo, "mods", "data", "bop")));
            Assert.False(Directory.Exists(Path.Combine(input, "songs", "Bop")));
            Assert.False(Directory.Exists(Path.Combine(input, "data", "Bop")));
        }

        [Fact]
        public void CleansAndRenamesFiles()
        {
            Run();
            // Readme.txt is gone, and song file names keep their case.
            Assert.Equal(new[] { "Inst.ogg", "Voices.OGG" }, Files("songs"));
            // Bop-Hard.json becomes lower case, bop-normal.json becomes bop.json, and
            // notes-normal.txt is dropped.
            Assert.Equal(new[] { "bop-hard.json", "bop.json" }, Files("data"));
        }

        [Fact]
        public void ReplacesChartsOfAnEarlierRun()
        {
            var earlier = Directory.CreateDirectory(Path.Combine(repo, "mods", "data", "bop")).FullName;
            File.WriteAllText(Path.Combine(earlier, "bop.json"), "old");
            File.WriteAllText(Path.Combine(earlier, "bop-hard.json"), "old");
            Run();
            Assert.Equal(new[] { "bop-hard.json", "bop.json" }, Files("data"));
            // The new chart's "{}" content replaces the "old" file from the earlier run.
            Assert.Equal("{}", File.ReadAllText(Path.Combine(earlier, "bop.json")));
        }

        [Fact]
        public void WritesChangeLists()
        {
            Run();
            var changes = File.ReadAllLines(Path.Combine(repo, "_changes", "bop.txt"));
            // The first two lines are sorted before comparing, so their order is not checked,
            // while the four song lines after them must match in exact order.
            Assert.Equal(new[] { "mods/data/bop/bop-hard.json", "mods/data/bop/bop.json" }, changes.Take(2).OrderBy(c => c));
            Assert.Equal(new[] { "mods/songs/bop/Voices.ogg", "mods/songs/bop/Inst.ogg", "mods/songs/bop/voices.ogg", "mods/songs/bop/inst.ogg" }, changes.Skip(2));
            var weeks = File.ReadAllLines(Path.Combine(repo, "_changes", "songs420.txt"));
            // The range 'a' to 'z' gives 26 expected entries, one per week file.
            Assert.Equal(Enumerable.Range('a', 26).Select(c => "mods/weeks/" + (char)c + ".json"), weeks);
        }

        [Fact]
        public void WritesWeekFiles()
        {
            Run();
            var b = JObject.Parse(File.ReadAllText(Path.Combine(repo, "mods", "weeks", "b.json")));
            Assert.Equal("b", (string)b["category"]);
            Assert.Equal("bop", (string)b["songs"][0][0]);
            // The difficulties are comma-joined in one string, and sorting them leaves their order
            // unchecked.
            Assert.Equal(new[] { "hard", "normal" }, ((string)b["songs"][0][1]).Split(',').OrderBy(d => d));
            var a = JObject.Parse(File.ReadAllText(Path.Combine(repo, "mods", "weeks", "a.json")));
            Assert.Equal("a", (string)a["category"]);
            // Week "a" has no songs in this batch, yet its file is still written with an empty
            // list.
            Assert.Empty(a["songs"]);
        }

        [Fact]
        public void ReportsAnErrorWhenChangesFolderIsMissing()
        {
            Directory.Delete(Path.Combine(repo, "_changes"));
            // The program runs in its own process, so its real console output can be captured.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            using var program = Process.Start(start);
            program.StandardInput.Write(input + "\n" + repo + "\n");
            program.StandardInput.Close();
            // Stderr is drained in the background so a full error pipe can't block the child while
            // stdout is read to its end.
            _ = program.StandardError.ReadToEndAsync();
            var output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            Assert.Contains("An error occurred", output);
            Assert.Contains("Could not find a part of the path", output);
        }
    }
}
