/*
 * Gathers song and chart folders from one directory tree into a repository's mods layout, then
 * writes week descriptor files for them. Main asks for a source path and collects every folder
 * nested below a "songs" or "data" folder. It then asks for the repository path and moves each
 * collected folder, under its lowercased name, into mods/songs or mods/data through Move. Next it
 * prunes and renames files in the repository and writes a list of paths per data folder into
 * _changes. Last, it builds one WeekFile per letter a to z from the data folder names and
 * serializes each to mods/weeks; any exception not caught per folder ends the run in Main's outer
 * handler.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Collections;

namespace week_json_maker
{
    /// <summary>
    /// Holds the program as static methods; Main calls Move once per collected folder.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Copies every file into the matching place under target, overwriting files of the same
        /// name, and only then deletes source recursively. A missing source, or a source equal to
        /// target, throws before anything is copied. A throw during copying leaves source in place
        /// and the part already copied in target.
        /// </summary>
        public static void Move(string source, string target)
        {
            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException("Source directory couldn't be found.");
            }

            // For the existing source this only returns its DirectoryInfo; for target it also
            // creates the folder and any missing parents, so the two full names can be compared.
            var source_info = Directory.CreateDirectory(source);
            var target_info = Directory.CreateDirectory(target);

            if (source_info.FullName == target_info.FullName)
            {
                throw new System.IO.IOException("Source and target directories are the same.");
            }

            // The two stacks stay in step: each pop takes a source folder together with the target
            // folder made for it, giving a depth-first walk without recursion.
            var sources = new Stack<DirectoryInfo>();
            sources.Push(source_info);

            var targets = new Stack<DirectoryInfo>();
            targets.Push(target_info);

            while (sources.Count > 0)
            {
                var current_source = sources.Pop();
                var current_target = targets.Pop();

                foreach (var file in current_source.GetFiles())
                {
                    file.CopyTo(Path.Combine(current_target.FullName, file.Name), true);
                }

                foreach (var directory in current_source.GetDirectories())
                {
                    sources.Push(directory);
                    // The target subfolder is created before its contents are visited, so empty
                    // source folders arrive as empty target folders.
                    targets.Push(current_target.CreateSubdirectory(directory.Name));
                }
            }

            source_info.Delete(true);
        }

        /// <summary>
        /// Inputs come from the console, not args. The repository must already contain the _changes
        /// and mods/weeks folders, because File.WriteAllLines and File.WriteAllText create no
        /// directories.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                System.Console.WriteLine("Coded by SAMPLE_DEV#0000");
                System.Console.Write("Enter the full path where you your song and data folders are\n(please note that all the files with be removed after this program has finished): ");

                string path = System.Console.ReadLine();

                // Lists folders at every depth below the source path, as full paths, so the part
                // relative to the source can be cut off below.
                List<string> allFolders = Directory.GetDirectories(path, "*", SearchOption.AllDirectories).ToList();

                List<string> dataFolders = new List<string>();

                List<string> songFolders = new List<string>();

                foreach (string folder in allFolders)
                {
                    // Matching requires separators on both sides, so only folders nested under a
                    // "data" or "songs" folder are collected, not those folders themselves.
                    string relative = folder.Substring(Path.TrimEndingDirectorySeparator(path).Length);
                    if (relative.Contains(Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar))
                    {
                        dataFolders.Add(folder);
                    }

                    if (relative.Contains(Path.DirectorySeparatorChar + "songs" + Path.DirectorySeparatorChar))
                    {
                        songFolders.Add(folder);
                    }

                }

                Console.Write("Enter the full path where the repo is (for example: C:\\repoName ): ");
                path = System.Console.ReadLine();

                // Song folders move before data folders. A folder that no longer exists, such as
                // one that lay inside a folder moved earlier, makes Move throw; only its message
                // is printed and the loop goes on.
                foreach (string folder in songFolders)
                {
                    try
                    {
                        // Substring keeps the leading separator, so the target is built from
                        // the mods/songs folder plus "<separator>name" in lowercase.
                        Move(folder, Path.Combine(path, "mods", "songs") + folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar)).ToLower());
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }

                }

                // Two collected folders with the same last name end up merged in one target
                // folder, with files of the later one overwriting the earlier.
                foreach (string folder in dataFolders)
                {
                    try
                    {
                        Move(folder, Path.Combine(path, "mods", "data") + folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar)).ToLower());
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e.Message);
                    }

                }


                // The lists are reused for files in the repository, and the matching is relative
                // to the repository path. Files lying directly in mods/data or mods/songs
                // therefore match as well.
                allFolders = Directory.GetFiles(path, "*", SearchOption.AllDirectories).ToList();

                 dataFolders = new List<string>();

                 songFolders = new List<string>();

                foreach (string folder in allFolders)
                {
                    string relative = folder.Substring(Path.TrimEndingDirectorySeparator(path).Length);
                    if (relative.Contains(Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar))
                    {
                        dataFolders.Add(folder);
                    }

                    if (relative.Contains(Path.DirectorySeparatorChar + "songs" + Path.DirectorySeparatorChar))
                    {
                        songFolders.Add(folder);
                    }

                }

                foreach (string folder in songFolders)
                {
                    // Everything under songs except .ogg audio is removed; the comparison is
                    // case-insensitive, so ".OGG" files are kept too.
                    if (!folder.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
                        File.Delete(folder);
                }

                foreach (string folder in dataFolders)
                {
                    // Any file other than .json below a data folder is deleted, so only .json
                    // files reach the rename steps.
                    if (!folder.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    {
                        File.Delete(folder);
                        continue;
                    }

                    try
                    {
                        // Replaces a lowercase file of that name left by an earlier run, as Move
                        // does; other failures are swallowed.
                        File.Move(folder, Path.Combine(Path.GetDirectoryName(folder), Path.GetFileName(folder).ToLower()), true);
                    }
                    catch (Exception) { }

                    // Runs only for the kept .json files, also when the
                    // lowercase move failed; a throw here leaves this try and ends the whole run
                    // in the outer handler.
                    if (folder.ToLower().Contains("-normal"))
                    {
                        // Example: Bopeebo-Normal.json was moved just above to
                        // bopeebo-normal.json, which now becomes bopeebo.json, replacing any file
                        // of that name; Replace strips every "-normal" in the name.
                        File.Move(Path.Combine(Path.GetDirectoryName(folder), Path.GetFileName(folder).ToLower()), Path.Combine(Path.GetDirectoryName(folder), Path.GetFileName(folder).ToLower().Replace("-normal","")), true);
                    }
                }


                // Each top-level folder under mods/data stands for one song from here on.
                dataFolders = Directory.GetDirectories(Path.Combine(path, "mods", "data"), "*", SearchOption.TopDirectoryOnly).ToList();
                songFolders = Directory.GetDirectories(Path.Combine(path, "mods", "songs"), "*", SearchOption.TopDirectoryOnly).ToList();

                List<string> toExport = new List<string>();

                foreach (string folder in dataFolders)
                {

                    // A fresh list per data folder, so each _changes file holds only that song's
                    // paths.
                    toExport = new List<string>();

                    List<string> allSongs = Directory.GetFiles(folder).ToList();

                    foreach (string song in allSongs)
                    {
                        // Both checks are case-sensitive and apply to the full path, so "credits"
                        // anywhere in the repository path or the folder name also drops the file.
                        if (song.EndsWith(".json") && !song.Contains("credits"))
                        {
                            toExport.Add("mods\\data\\" + folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1).ToLower() + "\\" + song.Substring(song.LastIndexOf(Path.DirectorySeparatorChar) + 1).ToLower());
                        }
                    }

                    // The four audio paths are listed whether or not such files exist, with both
                    // capitalizations of Voices and Inst.
                    toExport.Add("mods\\songs\\" + folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1).ToLower() + "\\" + "Voices.ogg");
                    toExport.Add("mods\\songs\\" + folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1).ToLower() + "\\" + "Inst.ogg");
                    toExport.Add("mods\\songs\\" + folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1).ToLower() + "\\" + "voices.ogg");
                    toExport.Add("mods\\songs\\" + folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1).ToLower() + "\\" + "inst.ogg");

                    // Paths are built with backslashes and turned into forward slashes here, so
                    // every listed path uses "/".
                    for(int i=0;i < toExport.Count;i++)
                    {
                        toExport[i] = toExport[i].Replace("\\","/");
                    }
                    
                    // The substring keeps the leading separator, so data folder bopeebo gives
                    // _changes/bopeebo.txt under the repository; an existing file is overwritten.
                    File.WriteAllLines(Path.Combine(path, "_changes") + folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar)).ToLower() + ".txt", toExport);

                }

                // Each of the 26 letters is one week category; a data folder joins the week whose
                // letter starts its name.
                string[] weeks = new string[] { "a","b","c","d","e","f","g","h","i","j","k","l","m","n","o","p","q","r","s","t","u","v","w","x","y","z"};

                List<string> songs420 = new List<string>();

                foreach(string week in weeks)
                {
                    songs420.Add("mods/weeks/" + week + ".json");
                }

                File.WriteAllLines(Path.Combine(path, "_changes", "songs420.txt"), songs420);

                dataFolders = Directory.GetDirectories(Path.Combine(path, "mods", "data"), "*", SearchOption.TopDirectoryOnly).ToList();

                List<WeekFile> json = new List<WeekFile>();

                // num counts the songs added to the current week, so songs[num] is the entry just
                // added; it restarts at zero for each letter.
                int num=0;
                for(int x = 0; x < weeks.Length;x++)
                {
                    num = 0;
                    json.Add(new WeekFile());
                    json[x].category = weeks[x];

                    foreach(string folder in dataFolders)
                    {
                        // StartsWith is case-sensitive, so a folder whose name starts with
                        // anything but a lowercase letter joins no week.
                        if (folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1).StartsWith(weeks[x]))
                        {
                            List<string> all = Directory.GetFiles(folder).ToList();
                            List<string> difficulty = new List<string>();

                            foreach (string jsonFile in all)
                            {
                                string fileName = jsonFile.Substring(jsonFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);

                                if (fileName.EndsWith(".json")){

                                    if (fileName.Contains(folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar)+1)))
                                    {
                                        string folderName = folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                        string fileNameNoExt = fileName.Remove(fileName.IndexOf(".json"));
                                        // Example for folder bopeebo: bopeebo-hard.json gives
                                        // "-hard", then "hard" once the first hyphen is removed.
                                        // bopeebo.json, possibly a renamed bopeebo-normal.json,
                                        // gives "" and is reported as normal. Replace removes
                                        // every copy of the folder name but Remove only the first
                                        // hyphen, so bopeebo-hard-2.json gives "hard-2".
                                        string fileNameSongOnly = fileNameNoExt.Replace(folderName, "");
                                        System.Console.WriteLine("first " + folderName);

                                        string onlyDifficulty = "";
                                        if (fileNameSongOnly.IndexOf("-") == -1)
                                            onlyDifficulty = fileNameSongOnly;
                                        else
                                            onlyDifficulty = fileNameSongOnly.Remove(fileNameSongOnly.IndexOf("-"), 1);

                                        Console.WriteLine((onlyDifficulty == "" ? "normal" : onlyDifficulty));
                                        difficulty.Add((onlyDifficulty == "" ? "normal" : onlyDifficulty));
                                    }
                                }
                            }

                            // Each song entry is an ArrayList whose first item is the folder name;
                            // the joined difficulty string becomes its second item below.
                            json[x].songs.Add(new ArrayList() { folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1) });

                            string difs = "";
                            foreach (string diff in difficulty)
                            {
                                difs += diff + ",";
                            }
                            // Cuts the trailing comma, e.g. "hard,normal," becomes "hard,normal";
                            // with no difficulties the empty string is kept.
                            if (difs.Length > 0)
                                difs = difs.Remove(difs.LastIndexOf(","));
                            Console.WriteLine(difs);
                            json[x].songs[num].Add(difs);
                            num++;

                        }

                    }
                    Console.WriteLine(json[x].songs.Count);
                }

                // Each of the 26 weeks gets a file, including weeks with no songs; existing files
                // are overwritten.
                for(int i = 0; i<weeks.Length;i++)
                {
                    // Newtonsoft writes the public fields, so each file holds difficulties,
                    // category, hideFreeplay, startUnlocked and songs as an array of [name,
                    // difficulties] pairs.
                    string jsonToW = JsonConvert.SerializeObject(json[i]);

                    File.WriteAllText(Path.Combine(path, "mods", "weeks", weeks[i] + ".json"), jsonToW);
                }


                // Waits for input so the console stays open after a successful run.
                System.Console.Read();


            }
            catch (Exception e)
            {
                // Reached by any exception not handled per folder, such as a path entered at a
                // prompt that does not exist; moves and deletions done before the throw stay done.
                System.Console.WriteLine("An error occurred");
                System.Console.WriteLine(e.StackTrace);
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("If you think it's not an user issue report this error to SAMPLE_DEV#0000");
                System.Console.ReadKey();
            }
        }
    }

    /// <summary>
    /// Shape of one week JSON file; Main sets only category and songs, so the other fields keep
    /// these defaults in every written file.
    /// </summary>
    [Serializable]
    public class WeekFile
    {
        public string difficulties = "";
        public string category = "";
        public bool hideFreeplay = false;
        public bool startUnlocked = true;
        /*
         * list of:
         * songname,
         * List of difficulties such as (hard,normal,easy)
         */
        public List<ArrayList> songs = new List<ArrayList>();
    }
}
