namespace EllaTix_s_mod_manager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;
    using System.Security.Cryptography;
    using System.Text;
    using System.Diagnostics;
    using System.Drawing;

    public partial class Form1 : Form
    {
        /// <summary>
        /// One add-on entry. Enabling pulls in everything in Dependencies, the mods this one needs.
        /// Disabling pulls down everything in Dependents, the mods that need this one.
        /// </summary>
        private class Mod
        {
            public string Name;
            public string FileName;
            public bool IsEnabled;
            public void Enable()
            {
                this.IsEnabled = true;
                this.Dependencies.ForEach(delegate(Mod mod)
                {
                    mod.Enable();
                });
            }
            public void Disable()
            {
                this.IsEnabled = false;
                this.Dependents.ForEach(delegate(Mod mod)
                {
                    mod.Disable();
                });
            }
            public List<Mod> Dependents = new List<Mod>();
            public List<Mod> Dependencies = new List<Mod>();
        }

        private delegate void Upd();

        private static string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ModList.rml");

        private string MinecraftFolderPath;

        private string branch;

        private List<Mod> Mods;

        private bool IsNotRefreshing = false;

        private Thread thread;

        public Form1(string file)
        {
            this.InitializeComponent();
            // Removes the copy that UpdateFiles moves aside when it cannot overwrite a locked
            // file, which covers this executable replacing itself.
            File.Delete(Application.ExecutablePath + ".old");
            // A ".rml" argument replaces the list path before the list is read, while a ".rmc"
            // argument is applied only after the list is loaded, since it just toggles mods that
            // already exist.
            if (file.EndsWith(".rml"))
                Form1.path = file;
            this.SetList();

            try
            {
                // Opening minecraft.jar for writing fails while another process holds it, such as
                // a running game, and then the tool exits rather than swap archives under it: no
                // message loop runs yet to exit, so the form closes as soon as it loads.
                if (File.Exists(Path.Combine(this.MinecraftFolderPath, "bin", "minecraft.jar")))
                    File.OpenWrite(Path.Combine(this.MinecraftFolderPath, "bin", "minecraft.jar")).Dispose();
            }
            catch
            {
                this.Load += delegate { this.Close(); };
            }

            if (file.EndsWith(".rmc"))
                this.OpenFile(file);
        }

        /// <summary>
        /// Reads the list file: line 0 is the game folder, line 1 the branch, then one triple per
        /// mod of name, file path relative to the folder, and "True"/"False".
        /// </summary>
        private List<Mod> GetMods()
        {
            List<Mod> Mods = new List<Mod>();

            if (!File.Exists(Form1.path))
            {
                OpenFileDialog FileOpen = new OpenFileDialog { Filter = "Файл списка модов (*.rml)|*.rml" };
                _ = FileOpen.ShowDialog();
                Form1.path = FileOpen.FileName;
            }
            if (File.Exists(Form1.path))
            {
                string[] Lines = File.ReadAllLines(Form1.path);

                this.MinecraftFolderPath = Lines[0];

                // An empty folder line means the parent of the current directory, kept with its
                // trailing backslash so relative names can be appended by plain concatenation.
                if (this.MinecraftFolderPath.Length == 0)
                {
                    string currentDir = Directory.GetCurrentDirectory();
                    this.MinecraftFolderPath = currentDir.Substring(0, currentDir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                }
                if (!Directory.Exists(this.MinecraftFolderPath))
                    _ = Directory.CreateDirectory(this.MinecraftFolderPath);

                this.branch = Lines[1];

                // The bound stops before a trailing partial triple, so 2 + 3n lines give n mods
                // and an incomplete tail is ignored.
                for (int i = 2; i < Lines.Length - 2; i += 3)
                {
                    Mod mod = new Mod
                    {
                        Name = Lines[i],
                        FileName = Lines[i + 1] == "In minecraft.jar" ?
                        Lines[i + 1] : Path.Combine(this.MinecraftFolderPath, Lines[i + 1]),
                        IsEnabled = Lines[i + 2] == bool.TrueString
                    };
                    Mods.Add(mod);
                }
                // Dependencies are written in the name itself: "Shaders (OptiFine)" depends on
                // "OptiFine", and "X (A, B)" on both A and B.
                Mods.ForEach(delegate (Mod mod)
                {
                    if (mod.Name.IndexOf('(') == -1)
                        return;
                    string n = mod.Name.Remove(0, mod.Name.IndexOf('(') + 1);
                    List<string> DependencyNames = new List<string>(n.Substring(0, n.Length - 1).Split(','));
                    DependencyNames.ForEach(delegate (string DependencyName)
                    {
                        List<Mod> Dependencies = Mods.FindAll(delegate (Mod m)
                        {
                            // A mod without parentheses matches by full name; one with them
                            // matches by the text before " (", so "Shaders (OptiFine)" is found as
                            // "Shaders".
                            if (m.Name.IndexOf('(') == -1 && m.Name == DependencyName.TrimStart())
                                return true;
                            else
                                return m.Name.IndexOf('(') != -1 && m.Name.Remove(m.Name.IndexOf('(') - 1) == DependencyName.TrimStart();
                        });
                        mod.Dependencies.AddRange(Dependencies);
                        Dependencies.ForEach(delegate (Mod m)
                        {
                            m.Dependents.Add(mod);
                        });
                    });
                });
            }
            return Mods;
        }

        private void SetList()
        {
            this.Mods = this.GetMods();

            // Item 0 is the check-all row, so every mod sits one index above its place in Mods.
            this.ModList.Items.Clear();
            _ = this.ModList.Items.Add("");
            // The check-all row starts checked if at least one mod is enabled.
            this.ModList.SetItemChecked(0, this.Mods.Find(mod => mod.IsEnabled) != null);
            this.Mods.ForEach(mod => _ = this.ModList.Items.Add(mod.Name));
            this.RefreshList();
        }

        private void RefreshList()
        {
            // SetItemChecked raises ItemCheck, and this flag keeps those programmatic changes from
            // being treated as user clicks.
            this.IsNotRefreshing = false;
            for (int i = 1; i < this.ModList.Items.Count; i++)
                this.ModList.SetItemChecked(i, this.Mods[i - 1].IsEnabled);
            this.IsNotRefreshing = true;
        }
        /// <summary>
        /// ItemCheck fires before the box changes, so the model is updated from NewValue and the
        /// boxes are then redrawn from the model, which also shows cascaded dependency changes.
        /// </summary>
        private void ModList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!this.IsNotRefreshing)
                return;
            int index = e.Index;
            if (index == 0)
            {
                if (e.NewValue == CheckState.Checked)
                    this.Mods.ForEach(mod => mod.Enable());
                else
                    this.Mods.ForEach(mod => mod.Disable());
            }
            else
            {
                if (e.NewValue == CheckState.Checked)
                    this.Mods[index - 1].Enable();
                else
                    this.Mods[index - 1].Disable();
            }
            this.RefreshList();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            this.ApplyButton_Click(sender, e);
            Application.Exit();
        }

        /// <summary>
        /// A trailing "_" on a file name marks it disabled. Applying renames files to match
        /// IsEnabled, then rewrites the list with paths made relative again.
        /// </summary>
        private void ApplyButton_Click(object sender, EventArgs e)
        {
            List<string> Lines = new List<string> { this.MinecraftFolderPath, this.branch };
            this.Mods.ForEach(
                delegate (Mod mod)
                {
                    try
                    {
                        Lines.Add(mod.Name);
                        if (mod.IsEnabled && mod.FileName[mod.FileName.Length - 1] == '_')
                        {
                            File.Move(mod.FileName, mod.FileName.Remove(mod.FileName.Length - 1));
                            mod.FileName = mod.FileName.Remove(mod.FileName.Length - 1);
                        }
                        else if (!mod.IsEnabled && mod.FileName[mod.FileName.Length - 1] != '_' && mod.FileName != "In minecraft.jar")
                        {
                            File.Move(mod.FileName, mod.FileName + "_");
                            mod.FileName += "_";
                        }
                    }
                    catch { }
                    Lines.Add(mod.FileName.StartsWith(this.MinecraftFolderPath) ?
                        mod.FileName.Substring(this.MinecraftFolderPath.Length) : mod.FileName);
                    Lines.Add(mod.IsEnabled.ToString());
                });
            // The game archive is chosen after renaming and before the list is written.
            this.ApplyMinecraftJar();
            File.WriteAllLines(Form1.path, Lines.ToArray());
        }

        /// <summary>
        /// Copies one prepared archive over bin\minecraft.jar. Forge with OptiFine wins over either
        /// alone, and Shaders only changes the choice when OptiFine is enabled.
        /// </summary>
        private void ApplyMinecraftJar()
        {
            if (!Directory.Exists(Path.Combine(this.MinecraftFolderPath, "bin")))
                return;
            if (this.Mods.Find(mod => mod.Name == "Forge") != null &&
                this.Mods.Find(a => a.Name == "Forge").IsEnabled &&
                this.Mods.Find(mod => mod.Name == "OptiFine") != null &&
                this.Mods.Find(a => a.Name == "OptiFine").IsEnabled)
            {
                if (this.Mods.Find(mod => mod.Name == "Shaders (OptiFine)") != null &&
                    this.Mods.Find(a => a.Name == "Shaders (OptiFine)").IsEnabled)
                    File.Copy(this.MinecraftFolderPath + "\\bin\\minecraft Forge + OptiFine + Shaders.jar", this.MinecraftFolderPath + "\\bin\\minecraft.jar", true);
                else
                    File.Copy(this.MinecraftFolderPath + "\\bin\\minecraft Forge + OptiFine.jar", this.MinecraftFolderPath + "\\bin\\minecraft.jar", true);
            }
            else if (this.Mods.Find(mod => mod.Name == "Forge") != null &&
                this.Mods.Find(a => a.Name == "Forge").IsEnabled)
                File.Copy(this.MinecraftFolderPath + "\\bin\\minecraft Forge.jar", this.MinecraftFolderPath + "\\bin\\minecraft.jar", true);
            else if (this.Mods.Find(mod => mod.Name == "OptiFine") != null &&
                this.Mods.Find(a => a.Name == "OptiFine").IsEnabled)
            {
                if (this.Mods.Find(mod => mod.Name == "Shaders (OptiFine)") != null &&
                    this.Mods.Find(a => a.Name == "Shaders (OptiFine)").IsEnabled)
                    File.Copy(this.MinecraftFolderPath + "\\bin\\minecraft OptiFine + Shaders.jar", this.MinecraftFolderPath + "\\bin\\minecraft.jar", true);
                else
                    File.Copy(this.MinecraftFolderPath + "\\bin\\minecraft OptiFine.jar", this.MinecraftFolderPath + "\\bin\\minecraft.jar", true);
            }
            else
                File.Copy(this.MinecraftFolderPath + "\\bin\\minecraft clean.jar", this.MinecraftFolderPath + "\\bin\\minecraft.jar", true);
        }
        private void CanselButton_Click(object sender, EventArgs e) => Application.Exit();
        private void OpenButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog FileOpen = new OpenFileDialog { Filter = "Файл сборки модов rmc|*.rmc" };
            _ = FileOpen.ShowDialog();
            this.OpenFile(FileOpen.FileName);
        }
        private void OpenFile(string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            List<string> Lines = new List<string>(File.ReadAllLines(file));

            // A build file is one mod name per line; every mod not listed is turned off, and
            // dependencies are not followed here.
            this.Mods.ForEach(mod => mod.IsEnabled = Lines.Contains(mod.Name));

            this.RefreshList();
        }
        private void CreateButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = "Файл сборки модов rmc|*.rmc" };
            _ = dialog.ShowDialog();
            if (dialog.FileName == "")
                return;
            string mods = "";
            this.Mods.ForEach(
                delegate (Mod mod)
                {
                    if (!mod.IsEnabled)
                        return;
                    mods += "\n" + mod.Name;
                });
            // With no mods enabled no file is written.
            if (mods.Length > 0)
                File.WriteAllText(dialog.FileName, mods.Substring(1));
        }

        private void SkinButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "Изображение в формате png|*.png" };
            if (dialog.ShowDialog() != DialogResult.OK ||
                !dialog.CheckFileExists)
                return;
            // The limit is 32 KB, 32768 bytes.
            if (new FileInfo(dialog.FileName).Length <= 1024 * 32)
            {
                Mod Mod = this.Mods.Find(a => a.Name == "CalsaTo's mod about everything (Forge)");
                if (Mod != null)
                {
                    ZipArchive Archive = ZipFile.Open(
                        Mod.FileName,
                        ZipArchiveMode.Update);
                    // The old entry is deleted first so the archive never holds two entries under
                    // this name.
                    Archive.GetEntry("CalsaTo/textures/skin.png")?.Delete();
                    _ = Archive.CreateEntryFromFile(
                        dialog.FileName,
                        "CalsaTo/textures/skin.png");
                    Archive.Dispose();
                }
            }
            else
            {
                new ErrorProvider().SetError(this.SkinButton, "Слишком большой размер скина! Не более 32Kb");
            }
        }

        private void RemoveSkinButton_Click(object sender, EventArgs e)
        {
            Mod Mod = this.Mods.Find(a => a.Name == "CalsaTo's mod about everything (Forge)");
            if (Mod == null)
                return;
            ZipArchive Archive = new ZipArchive(
                new FileStream(
                    Mod.FileName,
                    FileMode.Open), ZipArchiveMode.Update);
            Archive.GetEntry("CalsaTo/textures/skin.png")?.Delete();
            Archive.Dispose();
        }

        private void UpdateButton_Click(object sender, EventArgs e)
        {
            this.label1.Visible = true;
            this.progressBar1.Value = 0;
            this.Size = new Size(485, 492);
            this.UpdateButton.Enabled =
                this.ApplyButton.Enabled =
                this.CanselButton.Enabled =
                this.SaveButton.Enabled =
                this.RemoveSkinButton.Enabled =
                this.SkinButton.Enabled =
                this.OpenButton.Enabled =
                this.CreateButton.Enabled = false;
            this.thread = new Thread(this.UpdateFiles);
            this.thread.Start();
        }

        /// <summary>
        /// Runs on a worker thread, so every control change goes through Invoke.
        /// </summary>
        private void UpdateFiles()
        {
            Mod UtilMod = this.Mods.Find(mod => mod.Name == "CalsaTo's mod about everything (Forge)");
            byte[] skin = null;
            // The skin is taken out of the archive before hashing so the archive can match the
            // published hash, and is written back once all downloads finish.
            if (UtilMod != null)
            {
                ZipArchive Archive = ZipFile.Open(UtilMod.FileName, ZipArchiveMode.Read);
                ZipArchiveEntry entry = Archive.GetEntry("CalsaTo/textures/skin.png");
                if (entry != null)
                {
                    Stream Reader = entry.Open();
                    // One Read may return only part of the entry, so it is read to its end.
                    skin = new BinaryReader(Reader).ReadBytes((int)entry.Length);
                    Reader.Dispose();
                    Archive.Dispose();
                    Archive = ZipFile.Open(UtilMod.FileName, ZipArchiveMode.Update);
                    entry = Archive.GetEntry("CalsaTo/textures/skin.png");
                    entry.Delete();
                }
                Archive.Dispose();
            }

            // The skin is held only in memory until it is written back, so that is done even when
            // a download or a file fails.
            string[] lines;
            try
            {
                List<string> files = new List<string>();
                if (Directory.Exists(Path.Combine(this.MinecraftFolderPath, "mods")))
                    files.AddRange(Directory.GetFiles(Path.Combine(this.MinecraftFolderPath, "mods")));
                if (File.Exists(Path.Combine(this.MinecraftFolderPath, "Minecraft by EllaTix.exe")))
                    files.Add(Path.Combine(this.MinecraftFolderPath, "Minecraft by EllaTix.exe"));
                if (File.Exists(Path.Combine(this.MinecraftFolderPath, "Minecraft by EllaTix server.jar")))
                    files.Add(Path.Combine(this.MinecraftFolderPath, "Minecraft by EllaTix server.jar"));
                List<string> dirs = new List<string>
                {
                    Path.Combine(this.MinecraftFolderPath, "bin"),
                    Path.Combine(this.MinecraftFolderPath, "config"),
                    Path.Combine(this.MinecraftFolderPath, "coremods"),
                    Path.Combine(this.MinecraftFolderPath, "Flan"),
                    Path.Combine(this.MinecraftFolderPath, "lib"),
                    Path.Combine(this.MinecraftFolderPath, "Mod manager"),
                    Path.Combine(this.MinecraftFolderPath, "resources"),
                    Path.Combine(this.MinecraftFolderPath, "plugins")
                };

                // Subfolders are inserted right after their parent and visited in turn, so the whole
                // tree gets listed; a missing folder is removed and the index stepped back so the next
                // one is not skipped.
                for (int i = 0; i < dirs.Count; i++)
                {
                    if (Directory.Exists(dirs[i]))
                        dirs.InsertRange(i + 1, Directory.GetDirectories(dirs[i]));
                    else
                        dirs.RemoveAt(i--);
                }
                dirs.ForEach(dir => files.AddRange(Directory.GetFiles(dir)));

                // Build files belong to the user and are neither checked nor deleted.
                files.RemoveAll(file => file.EndsWith(".rmc"));

                WebClient client = new WebClient { BaseAddress = ConfigurationManager.AppSettings["UpdateServer"] + this.branch + "/" };

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.Expect100Continue = true;
                // The hash list alternates a relative path line and its hash line; an unpaired last
                // line is ignored.
                lines = Encoding.UTF8.GetString(client.DownloadData("hashes")).Split('\n');

                Dictionary<string, string> hashes = new Dictionary<string, string>();
                for (int i = 0; i < lines.Length - 1; i += 2)
                    hashes.Add(lines[i], lines[i + 1]);
                // minecraft.jar is produced locally by ApplyMinecraftJar, so it is neither checked nor
                // downloaded.
                hashes.Remove(@"bin\minecraft.jar");

                SHA256 SHA256 = SHA256.Create();

                // Each checked file and each remaining download adds one step, so the maximum uses the
                // larger of the two counts.
                this.Invoke(new Upd(() => this.progressBar1.Maximum = Math.Max(hashes.Count, files.Count)));
                Upd upd = new Upd(() => this.progressBar1.Increment(1));

                files.ForEach(
                    delegate (string file)
                    {
                        string path = file.Substring(this.MinecraftFolderPath.Length).Replace(Path.DirectorySeparatorChar, '\\');
                        // A disabled file is compared under its enabled name, and a download
                        // overwrites it under its current name, so it stays disabled.
                        if (path[path.Length - 1] == '_')
                            path = path.Remove(path.Length - 1);
                        this.Invoke(new Upd(() => this.label1.Text = "Проверка " + path));
                        if (hashes.ContainsKey(path))
                        {
                            FileStream stream = File.OpenRead(file);
                            // Uppercase hex with no separators, for example bytes 0A 1F give "0A1F".
                            string hash = BitConverter.ToString(SHA256.ComputeHash(stream)).Replace("-", string.Empty);
                            stream.Dispose();
                            if (hash != hashes[path])
                            {
                                this.Invoke(new Upd(() => this.label1.Text = "Скачивание " + path));
                                try
                                {
                                    client.DownloadFile(path, file);
                                }
                                catch
                                {
                                    File.Move(file, file + ".old");
                                    client.DownloadFile(path, file);
                                }
                            }
                            // Entries left in the dictionary afterwards are files missing locally.
                            hashes.Remove(path);
                            this.Invoke(upd);
                        }
                        else
                        {
                            this.Invoke(new Upd(() => this.label1.Text = "Удаление " + path));
                            File.Delete(file);
                        }
                    });

                SHA256.Dispose();

                foreach (string key in hashes.Keys)
                {
                    this.Invoke(new Upd(() => this.label1.Text = "Скачивание " + key));
                    string path = Path.Combine(this.MinecraftFolderPath, key);
                    // Keys come from the server and are only written when they resolve inside the game
                    // folder.
                    if (!this.IsInsideMinecraftFolder(path) ||
                        !this.IsInsideMinecraftFolder(Path.Combine(this.MinecraftFolderPath, path)))
                        continue;
                    if (!Directory.Exists(path.Remove(path.LastIndexOfAny(new[] { '\\', Path.DirectorySeparatorChar }))))
                        _ = Directory.CreateDirectory(path.Remove(path.LastIndexOfAny(new[] { '\\', Path.DirectorySeparatorChar })));
                    client.DownloadFile(key, Path.Combine(this.MinecraftFolderPath, path));
                    this.Invoke(upd);
                }

                client.Dispose();
            }
            finally
            {
                if (skin != null)
                {
                    ZipArchive Archive = ZipFile.Open(UtilMod.FileName, ZipArchiveMode.Update);
                    Archive.GetEntry("CalsaTo/textures/skin.png")?.Delete();
                    Stream Writer = Archive.CreateEntry("CalsaTo/textures/skin.png").Open();
                    Writer.Write(skin, 0, skin.Length);
                    Writer.Dispose();
                    Archive.Dispose();
                }
            }

            string modsPath = Path.Combine(this.MinecraftFolderPath, "Mod manager\\ModList.rml");
            lines = File.ReadAllLines(modsPath);
            // Applying first renames files by the current state and picks the game archive, so the
            // list read from the game folder is written back with the names now on disk.
            this.ApplyButton_Click(null, null);
            List<string> newLines = new List<string> { this.MinecraftFolderPath, this.branch };
            for (int i = 2; i < lines.Length - 2; i += 3)
            {
                newLines.Add(lines[i]);
                Mod mod = this.Mods.Find(m => m.Name == lines[i]);
                if (mod == null)
                {
                    newLines.Add(lines[i + 1]);
                    newLines.Add(lines[i + 2]);
                }
                else
                {
                    newLines.Add(mod.FileName.StartsWith(this.MinecraftFolderPath) ?
                        mod.FileName.Substring(this.MinecraftFolderPath.Length) : mod.FileName);
                    newLines.Add(mod.IsEnabled.ToString());
                }
            }
            File.WriteAllLines(modsPath, newLines);

            // The tool starts itself again so the updated files are used.
            this.Invoke(new Upd(delegate
            {
                this.SetList();
                _ = Process.Start(Application.ExecutablePath);
                // The update is over, so the closing below is no longer refused.
                this.thread = null;
                Application.Exit();
            }));
        }

        /// <summary>
        /// Compares full paths case-insensitively against the root with a separator appended, so a
        /// sibling like "game2" does not pass as inside "game".
        /// </summary>
        private bool IsInsideMinecraftFolder(string target)
        {
            string root = Path.GetFullPath(Path.Combine(this.MinecraftFolderPath, "."));
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(target).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Closing is refused while an update is still running.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) => e.Cancel = this.thread?.IsAlive ?? false;
    }
}
