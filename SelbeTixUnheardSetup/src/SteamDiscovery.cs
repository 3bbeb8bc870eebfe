/*
 * Finds game installations from Steam data: registry values give candidate Steam roots, each
 * root's libraryfolders files list more libraries, and each library's app manifest gives the
 * install folder name. Every candidate folder is resolved under steamapps/common, validated by
 * PackageEngine, and returned normalized, de-duplicated case-insensitively and sorted. Read or
 * parse errors for one root or library are swallowed, so the other roots and libraries are still
 * searched.
 */
using System; using System.Collections.Generic; using System.Diagnostics; using System.Drawing; using System.IO; using System.IO.Compression; using System.Linq; using System.Runtime.Serialization.Json; using System.Security; using System.Security.Cryptography; using System.Text; using System.Text.RegularExpressions; using System.Windows.Forms; using Microsoft.Win32;
namespace SelbeTix.UnheardSetup {
internal static class SteamDiscovery {
    const string DefaultInstallName="Unheard";
    /// <summary>
    /// Reverses the escaping used in Steam text files: doubled backslashes first, then escaped
    /// quotes.
    /// </summary>
    static string Unescape(string value){ return value.Replace(@"\\",@"\").Replace("\\\"","\""); }
    internal static IEnumerable<string> LibraryPaths(string text){
        // Matches a quoted path key or numeric key directly followed by a quoted value that may
        // contain escapes. A key followed by a brace does not match, and values that are not
        // rooted, such as plain numbers, are skipped.
        foreach(Match match in Regex.Matches(text,@"""(?:path|[0-9]+)""\s*""((?:\\.|[^""\\])*)""",RegexOptions.IgnoreCase)) { string path=Unescape(match.Groups[1].Value); if(Path.IsPathRooted(path)) yield return path; }
    }
    /// <summary>
    /// Uses the first installdir entry only; a manifest without one falls back to the default
    /// folder name.
    /// </summary>
    static string InstallDirectory(string text){ var match=Regex.Match(text,@"""installdir""\s*""((?:\\.|[^""\\])*)""",RegexOptions.IgnoreCase); return match.Success ? Unescape(match.Groups[1].Value) : DefaultInstallName; }
    internal static IEnumerable<string> RegistryRoots(){
        var roots=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Checks both user and machine hives in both registry views, reading two value names from
        // each, so up to eight paths are collected and merged case-insensitively.
        foreach(var hive in new[]{RegistryHive.CurrentUser,RegistryHive.LocalMachine}) foreach(var view in new[]{RegistryView.Registry32,RegistryView.Registry64}) {
            try { using(var root=RegistryKey.OpenBaseKey(hive,view)) using(var key=root.OpenSubKey(@"Software\Valve\Steam")) { if(key==null) continue; foreach(var name in new[]{"SteamPath","InstallPath"}) { var value=key.GetValue(name) as string; if(!string.IsNullOrWhiteSpace(value)) roots.Add(value); } } }
            catch(Exception error) when(error is SecurityException || error is UnauthorizedAccessException || error is IOException) {}
        }
        // Missing keys and access errors simply contribute nothing, so the set may be empty.
        return roots;
    }
    internal static List<string> FindGames(IEnumerable<string> roots){
        var libraries=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Each root also counts as a library. Library lists are read from both the steamapps and
        // config locations, and an unreadable file is skipped.
        foreach(var root in roots) { libraries.Add(root); foreach(var file in new[]{Path.Combine("steamapps","libraryfolders.vdf"),Path.Combine("config","libraryfolders.vdf")}) { try{ string vdf=Path.Combine(root,file); if(File.Exists(vdf)) foreach(var path in LibraryPaths(File.ReadAllText(vdf))) libraries.Add(path); }catch(Exception error) when(error is IOException || error is UnauthorizedAccessException || error is ArgumentException) {} } }
        var candidates=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach(var library in libraries) {
            // Steam stores the actual installation-directory name in each title's app
            // manifest, so the installer never depends on a developer's folder naming.
            try { string manifest=Path.Combine(library,"steamapps","appmanifest_942970.acf"); string installName=File.Exists(manifest)?InstallDirectory(File.ReadAllText(manifest)):DefaultInstallName; string candidate=PackageEngine.Resolve(Path.Combine(library,"steamapps","common"),installName); string reason; if(PackageEngine.ValidateGame(candidate,out reason)) candidates.Add(PackageEngine.NormalizeRoot(candidate)); }
            catch(Exception error) when(error is IOException || error is InvalidDataException || error is UnauthorizedAccessException || error is ArgumentException || error is NotSupportedException) {}
        }
        // Sorting gives a stable order regardless of registry or library order.
        return candidates.OrderBy(s=>s,StringComparer.OrdinalIgnoreCase).ToList();
    }
}
}
