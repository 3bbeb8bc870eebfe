/*
 * Installs and uninstalls an accessibility mod from a zip embedded in the executable, through a
 * console menu. PackageEngine loads that payload and checks that the chosen folder is a 32-bit
 * game root. It turns install or uninstall into a plan that maps relative paths to new bytes, or
 * to null for deletion. Apply runs the plan, checks each write and puts the earlier files back if
 * a step fails. A JSON manifest under the state folder records hashes of installed files and of
 * replaced originals. A later uninstall uses it to restore those originals and to leave alone
 * components that other mods use. Program finds the game folder from the registry or a folder
 * dialog, then loops over the menu and refuses to act while the game is running.
 */
using System;
using System.Collections.Generic;
using static System.Console;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SelbeTix.UnheardSetup
{
    /// <summary>
    /// One manifest entry per payload path, serialized as JSON through DataContractJsonSerializer.
    /// </summary>
    [DataContract]
    internal sealed class InstalledFile
    {
        [DataMember] public string Path;
        [DataMember] public string Hash;         // installed file after successful installation
        [DataMember] public string OriginalHash; // backed-up original that was replaced; null when none
        [DataMember] public bool Preserve;       // shared component already present before installation
    }

    /// <summary>
    /// Root of the manifest. ReadInventory rejects any Format other than 1, a null Files list, and
    /// paths repeated under a case-insensitive comparison.
    /// </summary>
    [DataContract]
    internal sealed class Inventory
    {
        [DataMember] public int Format = 1;
        [DataMember] public List<InstalledFile> Files = new List<InstalledFile>();
    }

    internal sealed class PackageEngine
    {
        internal const string Plugin = "BepInEx/plugins/UnheardAccessibility/UnheardAccessibility.dll";
        internal const string LegacyPlugin = "BepInEx/plugins/UnheardAccessibility.dll";
        internal const string LegacySpeechHost = "BepInEx/plugins/UnheardAccessibility.SpeechHost.exe";
        internal const string PluginConfig = "BepInEx/config/com.obdaza.unheard.accessibility.cfg";
        internal const string State = ".UnheardAccessibilityInstaller";
        internal const string Manifest = State + "/manifest.json";
        /// <summary>
        /// Payload paths use forward slashes and case-insensitive keys, mapped to the bytes to
        /// install. Each payload entry becomes one manifest record during Install.
        /// </summary>
        internal readonly Dictionary<string, byte[]> Payload;
        /// <summary>
        /// Optional hook called with each relative path just before Apply writes it. An exception
        /// it throws goes through the same rollback as a failed write.
        /// </summary>
        internal Action<string> BeforeWrite;

        internal PackageEngine()
        {
            // Directory entries have an empty Name and are skipped. Backslashes are turned into
            // slashes, so two entries that differ only in case or separator make Add throw.
            Payload = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            using (Stream source = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
            using (var zip = new System.IO.Compression.ZipArchive(source, System.IO.Compression.ZipArchiveMode.Read))
                foreach (System.IO.Compression.ZipArchiveEntry entry in zip.Entries) if (!string.IsNullOrEmpty(entry.Name)) using (var m = new MemoryStream()) { using (Stream s = entry.Open()) s.CopyTo(m); Payload.Add(entry.FullName.Replace('\\', '/'), m.ToArray()); }
            // Construction fails unless the mod's main plugin is in the payload, so the engine
            // never exists without it.
            if (!Payload.ContainsKey(Plugin)) throw new InvalidDataException("安装包缺少模组文件。");
        }

        /// <summary>
        /// Gives the full path without a trailing separator, except for a drive root, which keeps
        /// its separator. For example, "D:\Games\X\" becomes "D:\Games\X", while "C:\" stays "C:\".
        /// </summary>
        internal static string NormalizeRoot(string root)
        {
            if (string.IsNullOrWhiteSpace(root)) throw new InvalidDataException("未选择游戏目录。");
            string full = Path.GetFullPath(root), pathRoot = Path.GetPathRoot(full);
            return full.Length == pathRoot.Length ? pathRoot : full.TrimEnd('\\', '/');
        }

        /// <summary>
        /// Turns a manifest-style relative path into an absolute path inside root, or throws
        /// InvalidDataException.
        /// </summary>
        internal static string Resolve(string root, string relative)
        {
            root = NormalizeRoot(root);
            // Rooted paths and any colon are rejected, which blocks drive-relative paths and
            // alternate data streams.
            if (string.IsNullOrEmpty(relative) || Path.IsPathRooted(relative) || relative.Contains(':')) throw new InvalidDataException("安装文件路径不合法。");
            // Empty segments, "." and "..", and segments ending in a dot or space are rejected.
            // Windows would silently trim or collapse these, so the path actually used could
            // differ from the one that was checked. For example, "a//b" and "x/../y" both throw.
            if (relative.Replace('\\', '/').Split('/').Any(p => p.Length == 0 || p == "." || p == ".." || p.EndsWith(".") || p.EndsWith(" "))) throw new InvalidDataException("安装文件路径不合法。");
            string target = Path.GetFullPath(Path.Combine(root, relative.Replace('/', '\\')));
            string prefix = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Checks containment after GetFullPath, comparing against root plus a separator. This
            // way a sibling such as "D:\GamesX" cannot match root "D:\Games".
            if (!target.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("安装文件超出了游戏目录。");
            // 检测目标路径及其所有父文件夹是否存在链接或目录联接。
            for (string current = target; !string.IsNullOrEmpty(current); current = Path.GetDirectoryName(current))
            {
                // A path that does not exist yet keeps attributes at zero, so missing files and
                // folders pass the link check.
                FileAttributes attributes = 0;
                try { attributes = File.GetAttributes(current); }
                catch (FileNotFoundException) { }
                catch (DirectoryNotFoundException) { }
                if ((attributes & FileAttributes.ReparsePoint) != 0)
                    throw new InvalidDataException("所选路径包含链接或目录联接，请选择实际游戏文件夹。");
                // Stops at the drive root, where GetDirectoryName would return null.
                if (current == Path.GetPathRoot(current)) break;
            }
            return target;
        }

        /// <summary>
        /// Reports validity through the return value and reason instead of throwing, for the I/O,
        /// path and format exceptions listed in the filter.
        /// </summary>
        internal static bool ValidateGame(string root, out string reason)
        {
            try
            {
                string exe = Resolve(root, "Unheard.exe"), assembly = Resolve(root, "Unheard_Data/Managed/Assembly-CSharp.dll"), player = Resolve(root, "UnityPlayer.dll");
                // An empty Assembly-CSharp.dll counts as a damaged install and is rejected like a
                // missing one.
                if (!File.Exists(exe) || !File.Exists(assembly) || !File.Exists(player) || new FileInfo(assembly).Length == 0) throw new InvalidDataException("请选择包含 Unheard.exe 和 Unheard_Data 文件夹的游戏根目录。");
                using (var fs = File.OpenRead(exe))
                using (var reader = new BinaryReader(fs))
                {
                    // Reads the DOS header's "MZ" signature. Offset 0x3C holds the position of the
                    // PE header.
                    if (reader.BaseStream.Length < 64 || reader.ReadUInt16() != 0x5A4D) throw new InvalidDataException("Unheard.exe 不是有效的游戏程序。");
                    reader.BaseStream.Position = 0x3C;
                    int peOffset = reader.ReadInt32();
                    // The PE offset must lie past the DOS header and leave room for the 4-byte
                    // signature and the 2-byte machine field that are read next.
                    if (peOffset < 64 || peOffset > reader.BaseStream.Length - 6) throw new InvalidDataException("游戏程序文件不完整。");
                    reader.BaseStream.Position = peOffset;
                    // Requires the "PE\0\0" signature followed by machine type 0x014C (x86), so a
                    // 64-bit build fails with the 32-bit message.
                    if (reader.ReadUInt32() != 0x00004550 || reader.ReadUInt16() != 0x014C) throw new InvalidDataException("此安装包适用于疑案追声的 32 位 Windows 版本。");
                }
                reason = null; return true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException) { reason = "所选文件夹不是有效的游戏目录。" + ex.Message; return false; }
        }

        internal static bool GameRunning(string root)
        {
            string exe = Resolve(root, "Unheard.exe");
            // Only processes named after the game whose main module is the exe in this folder
            // count. A copy of the game installed elsewhere does not block the operation.
            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName("Unheard")) using (process)
                try { if (string.Equals(Path.GetFullPath(process.MainModule.FileName), exe, StringComparison.OrdinalIgnoreCase)) return true; }
                catch { return true; }
            return false;
        }
        internal bool HasMod(string root)
        {
            // Any current or legacy mod file, the config or the manifest counts as an existing
            // install, so uninstall can also clean up a manual or older install.
            return new[] { Plugin, LegacyPlugin, LegacySpeechHost, PluginConfig, Manifest }.Any(p => File.Exists(Resolve(root, p)));
        }

        private static bool Shared(string path)
        {
            // Everything outside the mod's own plugin folder is treated as possibly shared with
            // other mods, including PluginConfig and the legacy paths.
            return !path.StartsWith("BepInEx/plugins/UnheardAccessibility/", StringComparison.OrdinalIgnoreCase);
        }
        internal static string Hash(byte[] bytes)
        {
            // Uppercase hexadecimal SHA-256 without dashes, 64 characters long. Manifest hashes
            // are compared to this form as exact strings.
            using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "");
        }
        private static string BackupPath(string path)
        {
            // The backup name comes from the hash of the lower-cased path, so paths differing only
            // in case share one backup file and no folder structure is needed under originals.
            return State + "/originals/" + Hash(Encoding.UTF8.GetBytes(path.ToLowerInvariant())) + ".bin";
        }
        /// <summary>
        /// Returns null when there is no manifest. Otherwise it checks every record before use: the
        /// path must be in the current payload and must resolve, and every recorded original must
        /// still exist with a matching hash.
        /// </summary>
        private Inventory ReadInventory(string root)
        {
            string path = Resolve(root, Manifest); if (!File.Exists(path)) return null;
            Inventory inventory; using (Stream stream = File.OpenRead(path)) inventory = (Inventory)new DataContractJsonSerializer(typeof(Inventory)).ReadObject(stream);
            if (inventory == null || inventory.Format != 1 || inventory.Files == null || inventory.Files.Select(f => f.Path).Distinct(StringComparer.OrdinalIgnoreCase).Count() != inventory.Files.Count) throw new InvalidDataException("安装记录损坏，已停止操作以保护原文件。");
            foreach (InstalledFile file in inventory.Files)
            {
                if (!Payload.ContainsKey(file.Path)) throw new InvalidDataException("安装记录包含未知文件，已停止操作。");
                Resolve(root, file.Path);
                if (file.OriginalHash != null)
                {
                    string backup = Resolve(root, BackupPath(file.Path));
                    if (!File.Exists(backup) || Hash(File.ReadAllBytes(backup)) != file.OriginalHash) throw new InvalidDataException("原文件备份损坏或缺失，已停止操作。");
                }
            }
            return inventory;
        }
        private static IEnumerable<string> Tree(string root, string folder)
        {
            // Lists files recursively as slash-separated paths relative to root, or nothing if the
            // folder is missing. Each file goes through Resolve, so a link anywhere in the tree
            // makes the enumeration throw.
            string directory = Resolve(root, folder); if (!Directory.Exists(directory)) yield break;
            foreach (string file in Directory.GetFiles(directory)) { string relative = folder + "/" + Path.GetFileName(file); Resolve(root, relative); yield return relative; }
            foreach (string nested in Directory.GetDirectories(directory)) foreach (string value in Tree(root, folder + "/" + Path.GetFileName(nested))) yield return value;
        }
        private bool HasOtherMods(string root)
        {
            // Any DLL under plugins or patchers other than this mod's current or legacy plugin
            // means another mod is installed.
            return Tree(root, "BepInEx/plugins").Concat(Tree(root, "BepInEx/patchers")).Any(p => p.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) && !p.Equals(Plugin, StringComparison.OrdinalIgnoreCase) && !p.Equals(LegacyPlugin, StringComparison.OrdinalIgnoreCase));
        }

        internal void Install(string root)
        {
            string reason; if (!ValidateGame(root, out reason)) throw new InvalidDataException(reason); if (GameRunning(root)) throw new IOException("游戏正在运行，请关闭游戏后重试。");
            // previous lets a reinstall carry over OriginalHash and Preserve. Without that, a
            // second install would back up the mod's own copy as if it were the original.
            Inventory previous = ReadInventory(root); bool others = HasOtherMods(root); var next = new Inventory(); var writes = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, byte[]> file in Payload)
            {
                string target = Resolve(root, file.Key); byte[] current = File.Exists(target) ? File.ReadAllBytes(target) : null; string newHash = Hash(file.Value);
                InstalledFile prior = previous == null ? null : previous.Files.FirstOrDefault(f => f.Path.Equals(file.Key, StringComparison.OrdinalIgnoreCase));
                var record = new InstalledFile { Path = file.Key, Hash = newHash, OriginalHash = prior != null ? prior.OriginalHash : null, Preserve = prior != null && prior.Preserve };
                // When other mods exist, a shared file already on disk must be byte-identical to
                // the payload, or the whole install stops before anything is written. A matching
                // file that is new to the manifest is marked Preserve, so uninstall leaves it in
                // place.
                if (Shared(file.Key) && others && current != null) { if (Hash(current) != newHash) throw new IOException("检测到其他模组使用的不同版本共享组件：" + file.Key + "。为避免损坏其他模组，本次安装未执行。"); if (prior == null) record.Preserve = true; }
                // The first time the mod replaces a different shared file, the original bytes are
                // saved to the backup path in the same plan. This branch runs only without other
                // mods, because with others a differing file has already thrown.
                if (prior == null && Shared(file.Key) && current != null && Hash(current) != newHash) { record.OriginalHash = Hash(current); writes.Add(BackupPath(file.Key), current); }
                // Every payload file is written even if it is unchanged, and the indexer replaces
                // any earlier entry for the same key.
                next.Files.Add(record); writes[file.Key] = file.Value;
            }
            if (File.Exists(Resolve(root, LegacyPlugin))) writes[LegacyPlugin] = null;
            if (File.Exists(Resolve(root, LegacySpeechHost))) writes[LegacySpeechHost] = null;
            // The manifest is part of the same plan, so a rolled-back install also restores the
            // previous manifest.
            using (var ms = new MemoryStream()) { new DataContractJsonSerializer(typeof(Inventory)).WriteObject(ms, next); writes[Manifest] = ms.ToArray(); }
            Apply(root, writes);
        }

        internal string Uninstall(string root)
        {
            string reason; if (!ValidateGame(root, out reason)) throw new InvalidDataException(reason); if (GameRunning(root)) throw new IOException("游戏正在运行，请关闭游戏后重试。");
            // Returns a message without throwing when none of the detection paths exist.
            if (!HasMod(root)) return "未检测到模组文件，无需卸载。";
            Inventory inventory = ReadInventory(root); bool others = HasOtherMods(root); bool partial = false;
            var actions = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, byte[]> file in Payload)
            {
                string target = Resolve(root, file.Key);
                InstalledFile record = inventory != null ? inventory.Files.FirstOrDefault(f => f.Path.Equals(file.Key, StringComparison.OrdinalIgnoreCase)) : null;
                bool shared = Shared(file.Key);
                // Shared files are kept whenever another mod is present or the file was preserved
                // at install time. Keeping any file makes the uninstall partial.
                if (shared && (others || (record != null && record.Preserve))) { partial = true; continue; }
                if (!shared) { actions[file.Key] = null; continue; }
                // Without a manifest record, the payload hash is what the installed file is
                // expected to match.
                string expected = record == null ? Hash(file.Value) : record.Hash;
                // A shared file that changed since install is left in place. For example, a
                // recorded hash of A with disk content B means the file is kept and partial is
                // set.
                if (File.Exists(target) && Hash(File.ReadAllBytes(target)) != expected) { partial = true; continue; }
                // ReadInventory has already checked this backup against OriginalHash, so the
                // restored bytes are the recorded original.
                if (record != null && record.OriginalHash != null) actions[file.Key] = File.ReadAllBytes(Resolve(root, BackupPath(file.Key))); else actions[file.Key] = null;
            }
            actions[LegacyPlugin] = null; actions[LegacySpeechHost] = null; actions[PluginConfig] = null;
            // BepInEx's own log, config and cache are removed only when nothing was kept, no other
            // mods exist and no shared original is being restored.
            bool completeBepInEx = !others && !partial && (inventory == null || !inventory.Files.Any(f => Shared(f.Path) && f.OriginalHash != null));
            if (completeBepInEx)
            {
                actions["BepInEx/LogOutput.log"] = null; actions["BepInEx/config/BepInEx.cfg"] = null;
                foreach (string cache in Tree(root, "BepInEx/cache")) actions[cache] = null;
            }
            if (inventory != null)
            {
                // Backups are deleted in the same plan that restores them, so a rollback brings
                // both back. A kept file keeps its backup and the manifest for a later uninstall.
                foreach (InstalledFile original in inventory.Files.Where(f => f.OriginalHash != null && actions.ContainsKey(f.Path))) actions[BackupPath(original.Path)] = null;
                // The manifest is deleted only when no kept file still depends on a backup it
                // records.
                if (!inventory.Files.Any(f => f.OriginalHash != null && !actions.ContainsKey(f.Path))) actions[Manifest] = null;
            }
            Apply(root, actions); return completeBepInEx ? "卸载成功，已清理模组文件、日志和缓存。" : "卸载成功。已清理本模组文件；共享或已被修改的组件、日志及缓存已保留，以免影响其他内容。";
        }

        private void Apply(string root, Dictionary<string, byte[]> plan)
        {
            var backups = new Dictionary<string, byte[]>();
            // Every target is snapshotted before anything changes. A folder sitting on a target
            // path aborts the whole plan with no writes.
            foreach (string relative in plan.Keys) { string full = Resolve(root, relative); if (Directory.Exists(full)) throw new IOException("目标文件被同名文件夹占用：" + relative); backups[relative] = File.Exists(full) ? File.ReadAllBytes(full) : null; }
            var completed = new List<string>();
            try
            {
                foreach (KeyValuePair<string, byte[]> item in plan)
                {
                    if (BeforeWrite != null) BeforeWrite(item.Key);
                    // The path is recorded before writing, so a write that fails halfway is still
                    // restored from its snapshot.
                    completed.Add(item.Key); Write(root, item.Key, item.Value);
                    // Each written file is read back and rehashed, and a mismatch triggers the
                    // rollback.
                    if (item.Value != null && Hash(File.ReadAllBytes(Resolve(root, item.Key))) != Hash(item.Value)) throw new IOException("文件校验失败：" + item.Key);
                }
            }
            catch (Exception failure)
            {
                var restoreErrors = new List<string>();
                // Restores in reverse order from the snapshots, which deletes files that did not
                // exist before. Each restore failure is collected rather than stopping the loop.
                foreach (string relative in completed.AsEnumerable().Reverse()) { try { Write(root, relative, backups[relative]); } catch (Exception restoreFailure) { restoreErrors.Add(relative + ": " + restoreFailure.Message); } }
                if (restoreErrors.Count > 0) throw new IOException("操作失败，部分原文件无法恢复：" + string.Join("；", restoreErrors), failure);
                throw new IOException("操作失败，已恢复操作前的文件。" + failure.Message, failure);
            }
            finally
            {
                // Runs after both success and rollback. It removes empty parent folders of each
                // planned path from the deepest upward, and stops at the first folder it cannot
                // delete.
                foreach (string relative in plan.Keys)
                    for (string parent = Path.GetDirectoryName(relative.Replace('/', '\\')); !string.IsNullOrEmpty(parent); parent = Path.GetDirectoryName(parent))
                    {
                        string directory = Resolve(root, parent);
                        try { if (Directory.Exists(directory) && !Directory.EnumerateFileSystemEntries(directory).Any()) Directory.Delete(directory, false); }
                        catch (IOException) { break; } catch (UnauthorizedAccessException) { break; }
                    }
            }
        }

        private static void Write(string root, string relative, byte[] bytes)
        {
            string full = Resolve(root, relative);
            // A null value means delete, and a missing file is not an error. A non-null value
            // creates any missing folders and overwrites the file.
            if (bytes == null) { if (File.Exists(full)) File.Delete(full); }
            else { Directory.CreateDirectory(Path.GetDirectoryName(full)); File.WriteAllBytes(full, bytes); }
        }
    }

    internal static class Program
    {
        /// <summary>
        /// Supplies the console window handle used as the owner of the folder dialog.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")] static extern IntPtr GetConsoleWindow();

        [STAThread]
        private static int Main(string[] args)
        {
            OutputEncoding = new UTF8Encoding(false); InputEncoding = new UTF8Encoding(false);
            Title = "疑案追声无障碍模组安装器 v1.0.4";
            try
            {
                var engine = new PackageEngine();
                // With exactly the self-test argument, the program runs the tests against the
                // loaded engine and exits with their result instead of showing the menu.
                if (args.Length == 1 && args[0] == "--self-test") return SelfTests.Run(engine);
                string game = null;
                Clear(); WriteLine("正在通过注册表检测 Steam 和游戏目录……");
                var found = SteamDiscovery.FindGames(SteamDiscovery.RegistryRoots());
                // The first discovered folder is used. With none, Enter opens the folder dialog,
                // while "4" or end of input exits with code 0.
                if (found.Count > 0) game = found[0]; else { WriteLine("未检测到游戏目录，回车选择游戏所在的目录，输入4退出。"); var first = ReadLine(); if (first == null || first.Trim() == "4") return 0; game = ChooseFolder(null); }
                while (true)
                {
                    DrawMenu(game); var answer = ReadLine(); if (answer == null || answer.Trim() == "4") return 0;
                    answer = answer.Trim(); if (answer == "3") { game = ChooseFolder(game); continue; }
                    if (answer != "1" && answer != "2") { Pause("输入无效，请输入1、2、3或4。"); continue; }
                    // An invalid folder must be re-chosen before the action runs. If the new
                    // choice is still invalid, control returns to the menu.
                    string reason; if (!PackageEngine.ValidateGame(game, out reason)) { WriteLine("尚未选择有效的游戏目录。回车选择文件夹，输入4返回菜单。"); var reply = ReadLine(); if (reply == null) return 0; if (reply.Trim() == "4") continue; game = ChooseFolder(game); if (!PackageEngine.ValidateGame(game, out reason)) continue; }
                    if (!WaitForGame(game)) continue;
                    try
                    {
                        if (answer == "1") { WriteLine(engine.HasMod(game) ? "检测到已有模组，正在覆盖安装……" : "正在安装……"); engine.Install(game); Pause("安装成功，版本v1.0.4。请先启动读屏软件，再启动游戏。"); }
                        else { WriteLine("正在检查模组文件……"); Pause(engine.Uninstall(game)); }
                    }
                    catch (Exception ex)
                    {
                        // Walks the inner-exception chain, because Apply wraps the original error
                        // in an IOException. A permission error anywhere in the chain adds the
                        // run-as-administrator advice.
                        string advice = "操作未完成：" + ex.Message; for (Exception inner = ex; inner != null; inner = inner.InnerException) if (inner is UnauthorizedAccessException) { advice += "\n没有写入权限，请关闭安装器，右键选择“以管理员身份运行”后重试。"; break; }
                        Pause(advice);
                    }
                }
            }
            catch (Exception ex) { Pause("安装器无法继续：" + ex.Message); return 1; }
        }
        /// <summary>
        /// Console.Clear throws when output is redirected, so clearing only happens on a real
        /// console.
        /// </summary>
        private static void Clear() { if (!IsOutputRedirected) { Console.Clear(); CursorTop = 0; CursorLeft = 0; } }
        internal static void DrawMenu(string game)
        {
            Clear(); WriteLine("疑案追声无障碍模组，版本v1.0.4"); WriteLine("作者：林舟"); WriteLine("声明：本模组由林舟开发，完全免费，仅供非商业用途使用。禁止售卖、捆绑收费或以其他方式牟利；未经作者许可，不得修改后再次发布。"); WriteLine();
            WriteLine("当前游戏目录：" + (game ?? "未选择")); WriteLine("请选择"); WriteLine("1、安装"); WriteLine("2、卸载"); WriteLine("3、手动选择游戏文件夹"); WriteLine("4、退出"); WriteLine("请输入对应数字，按回车执行。");
        }
        private static void Pause(string message) { WriteLine(message); WriteLine("按回车返回主菜单。"); ReadLine(); }
        /// <summary>
        /// Re-checks each time Enter is pressed. It returns false on "4" or end of input so the
        /// caller skips the action.
        /// </summary>
        private static bool WaitForGame(string game)
        {
            while (PackageEngine.GameRunning(game))
            {
                WriteLine("游戏正在运行，请先关闭游戏。关闭后按回车重新检测，输入4返回菜单。"); var answer = ReadLine(); if (answer == null || answer.Trim() == "4") return false;
            }
            return true;
        }
        /// <summary>
        /// Keeps showing the dialog until a valid game root is chosen, which is returned
        /// normalized. Cancel, "4" or end of input returns the previous folder unchanged.
        /// </summary>
        private static string ChooseFolder(string previous)
        {
            while (true)
            {
                string selected;
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.Description = "请选择疑案追声游戏根目录（包含 Unheard.exe 和 Unheard_Data，可位于任意磁盘）";
                    dialog.ShowNewFolderButton = false; dialog.RootFolder = Environment.SpecialFolder.Desktop;
                    if (!string.IsNullOrEmpty(previous) && Directory.Exists(previous)) dialog.SelectedPath = previous;
                    if (dialog.ShowDialog(new ConsoleOwner()) != DialogResult.OK) return previous;
                    selected = dialog.SelectedPath;
                }
                string reason; if (PackageEngine.ValidateGame(selected, out reason)) return PackageEngine.NormalizeRoot(selected);
                WriteLine(reason); WriteLine("按回车重新选择游戏文件夹，输入4返回菜单。"); var retry = ReadLine(); if (retry == null || retry.Trim() == "4") return previous;
            }
        }
        /// <summary>
        /// Wraps the console window as an IWin32Window so the folder dialog opens owned by the
        /// console instead of with no parent.
        /// </summary>
        private sealed class ConsoleOwner : IWin32Window { public IntPtr Handle { get { return GetConsoleWindow(); } } }
    }
}
