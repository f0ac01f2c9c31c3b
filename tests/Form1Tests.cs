/*
 * Drives the mod manager window end to end against a throwaway game folder under the temp
 * directory, made per test instance and deleted in Dispose. Each test writes a list file, opens
 * the form on it, works its controls by name, and then checks the files on disk and the rewritten
 * list. File dialogs are answered by a timer that must be armed with Answer before the call that
 * opens the dialog, because that call blocks until the dialog closes. Zip helpers build and read
 * the jar archives used by the skin and update tests.
 */
namespace EllaTix_s_mod_manager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Drives Form1 as a user does: constructed with a list or build file, shown, its controls
    /// used by name, its file dialogs answered by a Timer that fills in the file name.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// List name given to the archive the skin and update tests write into; the same text is
        /// used in the local and server lists.
        /// </summary>
        private const string Util = "CalsaTo's mod about everything (Forge)";

        /// <summary>
        /// Path of the skin image inside that archive.
        /// </summary>
        private const string Skin = "CalsaTo/textures/skin.png";

        /// <summary>
        /// Unique per instance, and xUnit builds a new instance for each test, so tests never share
        /// files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "modmanager-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Ends with a separator, matching the folder line the form writes back, which the tests
        /// compare as the list's first line.
        /// </summary>
        private readonly string game;

        /// <summary>
        /// Sits one level below the game folder, which the empty-folder test relies on.
        /// </summary>
        private readonly string list;

        public Form1Tests()
        {
            this.game = Path.Combine(this.root, "game") + Path.DirectorySeparatorChar;
            this.list = Path.Combine(this.game, "Mod manager", "ModList.rml");
            // Both folders must exist before WriteList or any mod file is written.
            _ = Directory.CreateDirectory(Path.Combine(this.game, "Mod manager"));
            _ = Directory.CreateDirectory(Path.Combine(this.game, "mods"));
        }

        /// <summary>
        /// Recursive, so everything a test left under the root goes with it.
        /// </summary>
        public void Dispose() => Directory.Delete(this.root, true);

        /// <summary>Writes the list: the folder line, the branch, then name, path, state per mod.</summary>
        private void WriteList(string folder, params string[] mods)
        {
            // Mods come as three-line groups; a trailing group with fewer lines is expected to
            // give no row.
            File.WriteAllLines(this.list, new[] { folder, "master" }.Concat(mods));
        }

        /// <summary>
        /// Names with forward slashes still combine into valid paths, because Windows accepts
        /// either separator.
        /// </summary>
        private string Game(string name) => Path.Combine(this.game, name);

        private static Form1 Open(string file)
        {
            // Only the caller disposes the returned form.
            Form1 form = new Form1(file);
            // Shown so buttons are visible, since PerformClick does nothing on a control that
            // cannot be selected.
            form.Show();
            return form;
        }

        /// <summary>
        /// Searches only the form's direct children by Name; a missing name yields null, and the
        /// later call on it throws.
        /// </summary>
        private static T Get<T>(Form form, string name) where T : Control => (T)form.Controls[name];

        private static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
            // Drains what Application.Exit posts, as the program's own loop would.
            Application.DoEvents();
        }

        private static bool[] Checks(Form form)
        {
            CheckedListBox box = Get<CheckedListBox>(form, "ModList");
            // Index 0 is the check-all row, so callers Skip(1) to compare only the mods.
            return Enumerable.Range(0, box.Items.Count).Select(box.GetItemChecked).ToArray();
        }

        /// <summary>Answers the next file dialog with this file name, as a user would.</summary>
        private static void Answer(string file)
        {
            // This Timer ticks through the UI thread's messages, which the modal dialog's own loop
            // keeps pumping while the click that opened it is blocked.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                // Ticks before the dialog opens find no modal form and wait for the next tick.
                if (dialog == null)
                    return;
                // Disposed before answering, so one Answer closes exactly one dialog and cannot
                // answer a later one.
                timer.Dispose();
                // The first editable combo box gets the name, then the accept button confirms it.
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
        }

        private static byte[] Entry(string archive, string name)
        {
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                ZipArchiveEntry entry = zip.GetEntry(name);
                // Null for an absent entry lets tests assert that an entry was removed.
                if (entry == null)
                    return null;
                using (MemoryStream copy = new MemoryStream())
                {
                    // Copied into memory so the bytes outlive the archive, which closes on return.
                    entry.Open().CopyTo(copy);
                    return copy.ToArray();
                }
            }
        }

        private static void Zip(string archive, params string[] entries)
        {
            // Each entry holds its own path as text, so entries differ in content as well as name.
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
                foreach (string entry in entries)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                        writer.Write(entry);
        }

        /// <summary>
        /// The same length and seed give the same bytes, so a test rebuilds the expected content
        /// instead of storing it.
        /// </summary>
        private static byte[] Bytes(int length, int seed)
        {
            byte[] data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        [Fact]
        public void StartListsCheckAllRowThenModsAsTheirStates()
        {
            // A on at a.jar, B off at the underscore-suffixed b.jar_, then a lone name that
            // completes no group.
            this.WriteList(this.game, "A", "mods\\a.jar", "True", "B", "mods\\b.jar_", "False", "Half");
            Form1 form = Open(this.list);

            CheckedListBox box = Get<CheckedListBox>(form, "ModList");
            // Row 0 is the empty check-all row; the lone trailing name gives no row.
            Assert.Equal(new object[] { "", "A", "B" }, box.Items.Cast<object>().ToArray());
            Assert.Equal(new[] { true, true, false }, Checks(form));
            form.Dispose();

            // With no list at the path given, a dialog asks for one.
            Answer(this.list);
            form = Open(Path.Combine(this.root, "missing.rml"));
            Assert.Equal(3, Get<CheckedListBox>(form, "ModList").Items.Count);
            form.Dispose();
        }

        [Fact]
        public void EmptyFolderLineMeansParentOfCurrentDirectory()
        {
            File.WriteAllText(this.Game("mods/a.jar"), "a");
            // Empty folder line, so the form has to work out the game folder itself.
            this.WriteList("", "A", "mods\\a.jar", "True");
            string current = Directory.GetCurrentDirectory();
            // The list's own folder becomes current, so its parent is the game folder.
            Directory.SetCurrentDirectory(Path.Combine(this.game, "Mod manager"));
            try
            {
                Form1 form = Open(this.list);
                Get<CheckedListBox>(form, "ModList").SetItemChecked(1, false);
                Click(form, "ApplyButton");
                form.Dispose();
            }
            finally
            {
                // The current directory is process-wide; restoring it keeps it from leaking into
                // later tests.
                Directory.SetCurrentDirectory(current);
            }
            Assert.True(File.Exists(this.Game("mods/a.jar_")));
            // The empty line is replaced by the resolved folder, trailing separator included.
            Assert.Equal(new[] { this.game, "master", "A", "mods\\a.jar_", "False" }, File.ReadAllLines(this.list));
        }

        [Fact]
        public void RefusesToStartWhileTheGameHoldsTheJar()
        {
            _ = Directory.CreateDirectory(this.Game("bin"));
            this.WriteList(this.game, "A", "mods\\a.jar", "True");
            bool stayed = false;
            // An exclusive handle makes the game's jar look in use while the form starts.
            using (new FileStream(this.Game("bin/minecraft.jar"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                Form1 form = new Form1(this.list);
                // Fires after 3 s only if the loop is still running then; stayed records that it
                // was.
                Timer timer = new Timer { Interval = 3000 };
                timer.Tick += delegate
                {
                    timer.Dispose();
                    stayed = true;
                    form.Close();
                };
                timer.Start();
                // As Program.Main runs it: the loop ends at once, without the user closing.
                Application.Run(form);
            }
            // The loop ended before the timer fired, so the form quit by itself.
            Assert.False(stayed);
        }

        [Fact]
        public void SwitchingFollowsDependencies()
        {
            this.WriteList(this.game,
                "A", "mods\\a.jar_", "False",
                "B", "mods\\b.jar_", "False",
                "X (A, B)", "mods\\x.jar_", "False",
                "OptiFine", "In minecraft.jar", "False",
                "Shaders (OptiFine)", "In minecraft.jar", "False",
                "Y (Shaders)", "mods\\y.jar_", "False");
            Form1 form = Open(this.list);
            CheckedListBox box = Get<CheckedListBox>(form, "ModList");

            // Checking X (row 3) also checks A and B, named in its parentheses.
            box.SetItemChecked(3, true);
            Assert.Equal(new[] { true, true, true, false, false, false }, Checks(form).Skip(1));
            // Unchecking A clears X, which needs it, but leaves B on.
            box.SetItemChecked(1, false);
            Assert.Equal(new[] { false, true, false, false, false, false }, Checks(form).Skip(1));
            // A dependency named by the text before its own parentheses, followed through.
            box.SetItemChecked(6, true);
            Assert.Equal(new[] { false, true, false, true, true, true }, Checks(form).Skip(1));
            // Unchecking row 4 clears row 5, which names it, and row 6 through row 5.
            box.SetItemChecked(4, false);
            Assert.Equal(new[] { false, true, false, false, false, false }, Checks(form).Skip(1));

            // Row 0 switches every row, itself included.
            box.SetItemChecked(0, true);
            Assert.All(Checks(form), Assert.True);
            box.SetItemChecked(0, false);
            Assert.All(Checks(form), Assert.False);
            form.Dispose();
        }

        [Fact]
        public void ApplyRenamesRewritesListAndPicksTheJar()
        {
            string[] variants = { "Forge + OptiFine + Shaders", "Forge + OptiFine", "Forge", "OptiFine + Shaders", "OptiFine", "clean" };
            _ = Directory.CreateDirectory(this.Game("bin"));
            foreach (string variant in variants)
                File.WriteAllText(this.Game("bin/minecraft " + variant + ".jar"), variant);
            File.WriteAllText(this.Game("mods/a.jar"), "a");
            File.WriteAllText(this.Game("mods/b.jar_"), "b");
            this.WriteList(this.game,
                "A", "mods\\a.jar", "True",
                "B", "mods\\b.jar_", "False",
                "Forge", "In minecraft.jar", "False",
                "OptiFine", "In minecraft.jar", "False",
                "Shaders (OptiFine)", "In minecraft.jar", "False");
            Form1 form = Open(this.list);
            CheckedListBox box = Get<CheckedListBox>(form, "ModList");

            // A off and B on, with the three in-jar rows off, which the test expects to pick the
            // jar written as clean.
            box.SetItemChecked(1, false);
            box.SetItemChecked(2, true);
            Click(form, "ApplyButton");
            // Switching off appends an underscore to the file name and switching on removes it:
            // a.jar becomes a.jar_, b.jar_ becomes b.jar.
            Assert.Equal(new[] { "a.jar_", "b.jar" }, Directory.GetFiles(this.Game("mods")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { this.game, "master",
                "A", "mods\\a.jar_", "False",
                "B", "mods\\b.jar", "True",
                "Forge", "In minecraft.jar", "False",
                "OptiFine", "In minecraft.jar", "False",
                "Shaders (OptiFine)", "In minecraft.jar", "False" }, File.ReadAllLines(this.list));
            Assert.Equal("clean", File.ReadAllText(this.Game("bin/minecraft.jar")));

            // Forge, OptiFine and Shaders: rows 3, 4 and 5, in the order of the variants above.
            bool[][] states =
            {
                new[] { true, true, true }, new[] { true, true, false }, new[] { true, false, false },
                new[] { false, true, true }, new[] { false, true, false }, new[] { false, false, false },
            };
            // Rows 3, 4 and 5 are set in that order, so a dependency is set before the row naming
            // it and no cascade undoes an earlier setting.
            for (int i = 0; i < variants.Length; i++)
            {
                for (int j = 0; j < 3; j++)
                    box.SetItemChecked(3 + j, states[i][j]);
                Click(form, "ApplyButton");
                Assert.Equal(variants[i], File.ReadAllText(this.Game("bin/minecraft.jar")));
            }
            form.Dispose();
        }

        /// <summary>Switches the one mod A off, then clicks the button; tells whether the window closed.</summary>
        private bool SwitchOffAndClick(string button)
        {
            File.WriteAllText(this.Game("mods/a.jar"), "a");
            this.WriteList(this.game, "A", "mods\\a.jar", "True");
            Form1 form = Open(this.list);
            Get<CheckedListBox>(form, "ModList").SetItemChecked(1, false);
            Click(form, button);
            // Closing a shown, non-modal form disposes it, so IsDisposed tells whether the button
            // closed the window.
            return form.IsDisposed;
        }

        [Fact]
        public void SaveAppliesAndCloses()
        {
            Assert.True(this.SwitchOffAndClick("SaveButton"));
            Assert.True(File.Exists(this.Game("mods/a.jar_")));
            // Index 4 is A's state line after folder, branch, name and path.
            Assert.Equal("False", File.ReadAllLines(this.list)[4]);
        }

        [Fact]
        public void CancelClosesAndWritesNothing()
        {
            Assert.True(this.SwitchOffAndClick("CanselButton"));
            Assert.True(File.Exists(this.Game("mods/a.jar")));
            // Still True, so nothing was written back.
            Assert.Equal("True", File.ReadAllLines(this.list)[4]);
        }

        [Fact]
        public void BuildFileHoldsEnabledNamesAndOpensThemExactly()
        {
            this.WriteList(this.game,
                "A", "mods\\a.jar", "True",
                "B (A)", "mods\\b.jar_", "False",
                "C", "mods\\c.jar", "True");
            Form1 form = Open(this.list);
            string build = Path.Combine(this.root, "build.rmc");
            // Armed before the click, because the save dialog blocks inside the click.
            Answer(build);
            Click(form, "CreateButton");
            // Only enabled names, joined by a bare newline with none at the end.
            Assert.Equal("A\nC", File.ReadAllText(build));

            // With no mod enabled no file is written.
            Get<CheckedListBox>(form, "ModList").SetItemChecked(0, false);
            string empty = Path.Combine(this.root, "empty.rmc");
            Answer(empty);
            Click(form, "CreateButton");
            // Unchecking row 0 cleared all mods, and the dialog was answered, yet no file appears.
            Assert.False(File.Exists(empty));

            // Opening enables exactly the listed mods, without B's dependency A.
            File.WriteAllText(build, "B (A)\nC");
            Answer(build);
            Click(form, "OpenButton");
            Assert.Equal(new[] { false, true, true }, Checks(form).Skip(1));
            form.Dispose();

            // As the argument at start, once the list is known.
            File.WriteAllText(build, "A");
            form = Open(build);
            // A is on from the build file; B and C, though C was on in the list, are off.
            Assert.Equal(new[] { true, false, false }, Checks(form).Skip(1));
            form.Dispose();
        }

        [Fact]
        public void SkinIsSetUpTo32KbAndRemoved()
        {
            // The archive starts with two entries, the skin being one of them.
            Zip(this.Game("mods/util.jar"), "CalsaTo/other.txt", Skin);
            this.WriteList(this.game, Util, "mods\\util.jar", "True");
            Form1 form = Open(this.list);
            string png = Path.Combine(this.root, "skin.png");

            // Exactly 32768 bytes, the largest size the test expects to be accepted.
            File.WriteAllBytes(png, Bytes(32768, 1));
            Answer(png);
            Click(form, "SkinButton");
            Assert.Equal(Bytes(32768, 1), Entry(this.Game("mods/util.jar"), Skin));
            // Still two entries, so the skin was replaced, not added a second time.
            using (ZipArchive zip = ZipFile.OpenRead(this.Game("mods/util.jar")))
                Assert.Equal(2, zip.Entries.Count);

            // One byte more is refused with an error mark beside the button.
            int controls = form.Controls.Count;
            File.WriteAllBytes(png, Bytes(32769, 2));
            Answer(png);
            Click(form, "SkinButton");
            Assert.Equal(Bytes(32768, 1), Entry(this.Game("mods/util.jar"), Skin));
            // The error mark shows up as a control added to the form.
            Assert.True(form.Controls.Count > controls);

            Click(form, "RemoveSkinButton");
            // Only the skin entry goes; the other entry stays.
            Assert.Null(Entry(this.Game("mods/util.jar"), Skin));
            Assert.NotNull(Entry(this.Game("mods/util.jar"), "CalsaTo/other.txt"));
            form.Dispose();
        }

        [Fact]
        public void UpdateBringsTheFolderToTheServerAndRestarts()
        {
            string server = Path.Combine(this.root, "server", "master") + Path.DirectorySeparatorChar;
            _ = Directory.CreateDirectory(Path.Combine(server, "mods"));
            _ = Directory.CreateDirectory(Path.Combine(server, "Mod manager"));
            File.WriteAllText(server + "mods/a.jar", "new a");
            File.WriteAllText(server + "mods/b.jar", "new b");
            File.WriteAllText(server + "mods/n.jar", "n");
            _ = Directory.CreateDirectory(server + "newdir/sub");
            File.WriteAllText(server + "newdir/sub/deep.txt", "deep");
            // A file at the top of the tree, outside mods, to show the whole folder is brought
            // over.
            File.WriteAllText(server + "Minecraft by EllaTix server.jar", "top");
            // The server archive has a new entry but no skin, so a kept skin must come from the
            // local copy.
            Zip(server + "mods/util.jar", "CalsaTo/other.txt", "CalsaTo/new.txt");
            File.WriteAllLines(server + "Mod manager/ModList.rml", new[] { "", "master",
                "A", "mods\\a.jar", "False",
                "B", "mods\\b.jar", "True",
                Util, "mods\\util.jar", "True",
                "N", "mods\\n.jar", "True" });

            File.WriteAllText(this.Game("mods/a.jar"), "old a");
            File.WriteAllText(this.Game("mods/b.jar_"), "old b");
            // Exists only locally, so the update is expected to delete it.
            File.WriteAllText(this.Game("mods/gone.jar"), "gone");
            // A build file in mods, expected to survive though the server lacks it.
            File.WriteAllText(this.Game("mods/keep.rmc"), "A");
            Zip(this.Game("mods/util.jar"), "CalsaTo/other.txt");
            // Adds a 30000-byte skin, under the 32768 limit, to the local archive only.
            using (ZipArchive zip = ZipFile.Open(this.Game("mods/util.jar"), ZipArchiveMode.Update))
            using (Stream entry = zip.CreateEntry(Skin).Open())
                entry.Write(Bytes(30000, 3), 0, 30000);
            this.WriteList(this.game,
                "A", "mods\\a.jar", "True",
                "B", "mods\\b.jar_", "False",
                Util, "mods\\util.jar", "True");

            // Script found four levels above the test output folder; it gets the server tree and
            // port 18765 as arguments.
            string stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/update-server"));
            Process process = Process.Start(new ProcessStartInfo("python3", "\"" + stub + "\" \"" + Path.Combine(this.root, "server") + "\" 18765") { UseShellExecute = false });
            try
            {
                // Gives the server a second to start listening before the form connects.
                System.Threading.Thread.Sleep(1000);
                Form1 form = Open(this.list);
                // Switched off but not applied: the update applies it, and the list names the file.
                Get<CheckedListBox>(form, "ModList").SetItemChecked(1, false);
                Click(form, "UpdateButton");
                // While the update runs the window refuses to close.
                form.Close();
                Assert.False(form.IsDisposed);
                // Waits up to 60 s, pumping messages, for the restart to close the window.
                Stopwatch watch = Stopwatch.StartNew();
                while (!form.IsDisposed && watch.Elapsed.TotalSeconds < 60)
                {
                    // No message loop runs in the test, so DoEvents lets the form's pending work
                    // and its closing go through.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.True(form.IsDisposed);
            }
            finally
            {
                // Runs even when an assertion inside fails, so the server never outlives the test.
                process.Kill();
            }

            // A was switched off only in the form, and the update still stored the new copy as
            // a.jar_.
            Assert.Equal("new a", File.ReadAllText(this.Game("mods/a.jar_")));
            // B keeps its local off state over the server's True, so the new b.jar arrives as
            // b.jar_ and no b.jar remains.
            Assert.Equal("new b", File.ReadAllText(this.Game("mods/b.jar_")));
            Assert.False(File.Exists(this.Game("mods/b.jar")));
            Assert.False(File.Exists(this.Game("mods/gone.jar")));
            Assert.True(File.Exists(this.Game("mods/keep.rmc")));
            Assert.Equal("deep", File.ReadAllText(this.Game("newdir/sub/deep.txt")));
            Assert.Equal("top", File.ReadAllText(this.Game("Minecraft by EllaTix server.jar")));
            Assert.NotNull(Entry(this.Game("mods/util.jar"), "CalsaTo/new.txt"));
            // The local skin bytes carried into the archive taken from the server.
            Assert.Equal(Bytes(30000, 3), Entry(this.Game("mods/util.jar"), Skin));
            // N comes in from the server list; the folder line stays the local game folder rather
            // than the server's empty one.
            Assert.Equal(new[] { this.game, "master",
                "A", "mods\\a.jar_", "False",
                "B", "mods\\b.jar_", "False",
                Util, "mods\\util.jar", "True",
                "N", "mods\\n.jar", "True" }, File.ReadAllLines(this.list));
        }
    }
}
