/*
 * Runs an end-to-end self-test of the installer against throwaway game folders under the system
 * temp directory and returns 0 when every check passes. Each check either passes and bumps a
 * counter, or throws with its name, so the first failure stops the run. Tests compare file-tree
 * snapshots (relative path to content hash) taken before and after installs, uninstalls, failure
 * hooks and conflicts. The engine's BeforeWrite hook simulates write failures, and later tests
 * spawn processes, create a junction and map a drive letter. The outer finally deletes the temp
 * tree only after confirming it is the uniquely named test folder.
 */
using System; using System.Collections.Generic; using System.Diagnostics; using System.Drawing; using System.IO; using System.IO.Compression; using System.Linq; using System.Reflection; using System.Runtime.Serialization.Json; using System.Security; using System.Text; using System.Text.RegularExpressions; using System.Windows.Forms; using Microsoft.Win32;
namespace SelbeTix.UnheardSetup {
internal static class SelfTests {
    /// <summary>
    /// Counts only passing checks; a failing one throws an exception carrying its name, so the run
    /// stops at the first failure.
    /// </summary>
    static int _checks; static void Check(bool condition,string name){ if(!condition) throw new Exception("Self-test failed: "+name); _checks++; }
    /// <summary>
    /// Any exception type counts as a rejection; the check fails only when the action returns
    /// normally.
    /// </summary>
    static void Rejected(Action action,string name){ bool rejected=false; try{action();}catch{ rejected=true; } Check(rejected,name); }
    /// <summary>
    /// Goes through PackageEngine.Resolve so fixture paths are built the same way the engine builds
    /// them, creating parent folders first.
    /// </summary>
    static void Put(string root,string relative,byte[] value){ string path=PackageEngine.Resolve(root,relative); Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllBytes(path,value); }
    static void Text(string root,string relative,string text){ Put(root,relative,Encoding.UTF8.GetBytes(text)); }
    /// <summary>
    /// Builds a minimal game folder: a small executable header plus data, engine and save files.
    /// The save file is the user data that must survive every uninstall.
    /// </summary>
    static string Fixture(string root){ byte[] bytes=new byte[512]; bytes[0]=0x4d; bytes[1]=0x5a; bytes[0x3c]=0x80; bytes[0x80]=0x50; bytes[0x81]=0x45; bytes[0x84]=0x4c; bytes[0x85]=1; Put(root,"Unheard.exe",bytes); Text(root,"Unheard_Data/Managed/Assembly-CSharp.dll","fixture game data"); Text(root,"UnityPlayer.dll","fixture engine"); Text(root,"Unheard_Data/save-fixture.txt","save must survive"); return root; }
    /// <summary>
    /// Keys keep the leading separator left by Substring(root.Length), and only files are listed,
    /// so empty directories left behind never affect a comparison.
    /// </summary>
    static Dictionary<string,string> Snapshot(string root){ return Directory.GetFiles(root,"*",SearchOption.AllDirectories).ToDictionary(p=>p.Substring(root.Length),p=>PackageEngine.Hash(File.ReadAllBytes(p))); }
    /// <summary>
    /// Trees are equal when they have the same number of files and every path maps to the same hash
    /// in both.
    /// </summary>
    static bool Equal(Dictionary<string,string> a,Dictionary<string,string> b){ return a.Count==b.Count && a.All(p=>b.ContainsKey(p.Key) && b[p.Key]==p.Value); }
    internal static int Run(PackageEngine engine){
        // A GUID suffix isolates each run, and the fixed prefix is what the final cleanup guard
        // checks before deleting.
        string temp=Path.Combine(Path.GetTempPath(),"UnheardSetupTests-"+Guid.NewGuid().ToString("N")); Directory.CreateDirectory(temp); string game=null,corrupt=null;
        try{
            // The fixture path deliberately contains non-ASCII characters and a space. The
            // baseline is the pristine game, which every later full cleanup must reproduce
            // exactly.
            game=Fixture(Path.Combine(temp,"非Steam 路径")); var baseline=Snapshot(game); string reason;
            Check(PackageEngine.ValidateGame(game,out reason),"arbitrary non-Steam folder");
            Check(!PackageEngine.ValidateGame(temp,out reason),"wrong parent rejected");
            Check(!PackageEngine.ValidateGame(null,out reason),"no directory rejected");
            Check(PackageEngine.NormalizeRoot(@"D:\")==@"D:\","drive-root normalization");
            Check(PackageEngine.Resolve(@"D:\","Unheard.exe")==@"D:\Unheard.exe","drive-root resolution");
            // Each entry must make Resolve throw: parent traversal, absolute and rooted paths, a
            // colon stream name, a traversal that stays inside, and a segment ending in a dot.
            string[] escapes={"../outside","BepInEx/../../outside","C:\\outside","/absolute","file:stream","BepInEx/../file","x./file"}; foreach(var bad in escapes) Rejected(()=>PackageEngine.Resolve(game,bad),"path escape "+bad);
            // Uninstalling when nothing is installed must return this exact message rather than
            // fail.
            Check(engine.Uninstall(game)=="未检测到模组文件，无需卸载。","absent uninstall");
            engine.Install(game); Check(engine.HasMod(game),"fresh install detected");
            foreach(var item in engine.Payload) Check(PackageEngine.Hash(File.ReadAllBytes(PackageEngine.Resolve(game,item.Key)))==PackageEngine.Hash(item.Value),"payload hash "+item.Key);
            // Overwrites the installed plugin with stale content to prove a reinstall replaces it
            // with the payload bytes.
            const string dll="BepInEx/plugins/UnheardAccessibility/UnheardAccessibility.dll"; Text(game,dll,"old version"); engine.Install(game);
            Check(PackageEngine.Hash(File.ReadAllBytes(PackageEngine.Resolve(game,dll)))==PackageEngine.Hash(engine.Payload[dll]),"overwrite old mod");
            // Adds a user config, loader config, log and nested cache file. The next check expects
            // uninstall to remove all of them and return exactly to the baseline.
            Text(game,"BepInEx/config/com.obdaza.unheard.accessibility.cfg","user setting"); Text(game,"BepInEx/config/BepInEx.cfg","loader setting"); Text(game,"BepInEx/LogOutput.log","mod log"); Text(game,"BepInEx/cache/sub/cache.dat","cache");
            engine.Uninstall(game); Check(Equal(baseline,Snapshot(game)),"uninstall removes own files logs/cache and preserves game/save");
            Check(!engine.HasMod(game),"uninstall detected absent");
            // Simulates a manual install without an installer manifest, plus two loose files in
            // the plugins root, which uninstall must still remove.
            foreach(var item in engine.Payload) Put(game,item.Key,item.Value); Text(game,"BepInEx/plugins/UnheardAccessibility.dll","former loose plugin"); Text(game,"BepInEx/plugins/UnheardAccessibility.SpeechHost.exe","former speech host"); engine.Uninstall(game); Check(Equal(baseline,Snapshot(game)),"legacy manual installation cleanup");
            // A leftover speech host next to the plugins must be deleted by install itself, not
            // only by uninstall.
            Text(game,"BepInEx/plugins/UnheardAccessibility.SpeechHost.exe","former speech host"); engine.Install(game); Check(!File.Exists(PackageEngine.Resolve(game,"BepInEx/plugins/UnheardAccessibility.SpeechHost.exe")),"retired speech host removed on install"); engine.Uninstall(game); Check(Equal(baseline,Snapshot(game)),"retired host migration cleanup");
            // A pre-existing Tolk.dll must survive two installs and an uninstall unchanged. It is
            // deleted afterwards so later baseline comparisons stay valid.
            Text(game,"Tolk.dll","original shared file"); var preserved=Snapshot(game); engine.Install(game); engine.Install(game); engine.Uninstall(game); Check(Equal(preserved,Snapshot(game)),"original shared file restored across reinstall"); File.Delete(PackageEngine.Resolve(game,"Tolk.dll"));
            // The hook throws when the plugin DLL is about to be written. Install must report the
            // error and leave the tree byte-for-byte at the baseline.
            engine.BeforeWrite=p=>{ if(p==dll) throw new IOException("injected write failure"); }; Rejected(()=>engine.Install(game),"install failure reported"); engine.BeforeWrite=null; Check(Equal(baseline,Snapshot(game)),"failed install rollback");
            // Failing while the manifest is written during uninstall must restore the fully
            // installed tree, not a half-removed one.
            engine.Install(game); var installed=Snapshot(game); engine.BeforeWrite=p=>{ if(p==".UnheardAccessibilityInstaller/manifest.json") throw new IOException("injected uninstall failure"); }; Rejected(()=>engine.Uninstall(game),"uninstall failure reported"); engine.BeforeWrite=null; Check(Equal(installed,Snapshot(game)),"failed uninstall rollback");
            // The mod is installed here from the previous step. Foreign plugin, log and cache
            // files are added before uninstalling.
            Text(game,"BepInEx/plugins/OtherMod/Other.dll","other mod"); Text(game,"BepInEx/LogOutput.log","shared log"); Text(game,"BepInEx/cache/other.dat","shared cache"); engine.Uninstall(game);
            Check(File.Exists(PackageEngine.Resolve(game,"BepInEx/plugins/OtherMod/Other.dll")),"other mod retained"); Check(File.Exists(PackageEngine.Resolve(game,"winhttp.dll")),"shared loader retained"); Check(File.Exists(PackageEngine.Resolve(game,"BepInEx/LogOutput.log")) && File.Exists(PackageEngine.Resolve(game,"BepInEx/cache/other.dat")),"shared log/cache retained"); Check(!File.Exists(PackageEngine.Resolve(game,dll)),"our plugin removed beside others");
            // With the mod uninstalled, a Tolk.dll of different content must block install with
            // nothing written.
            Text(game,"Tolk.dll","other version"); var conflict=Snapshot(game); Rejected(()=>engine.Install(game),"incompatible shared dependency rejected"); Check(Equal(conflict,Snapshot(game)),"conflict has no partial writes");
            // A manifest listing a path outside the game root must make uninstall throw before any
            // file changes.
            corrupt=Fixture(Path.Combine(temp,"corrupt")); engine.Install(corrupt); Text(corrupt,".UnheardAccessibilityInstaller/manifest.json","{\"Format\":1,\"Files\":[{\"Path\":\"../outside\"}]}"); var corruptBefore=Snapshot(corrupt); Rejected(()=>engine.Uninstall(corrupt),"malicious manifest rejected"); Check(Equal(corruptBefore,Snapshot(corrupt)),"malicious manifest no writes");
            // A shared file changed after install counts as belonging to someone else and must be
            // left with its new content.
            var modified=Fixture(Path.Combine(temp,"modified")); engine.Install(modified); Text(modified,"Tolk.dll","subsequently installed shared component"); engine.Uninstall(modified); Check(File.ReadAllText(PackageEngine.Resolve(modified,"Tolk.dll"))=="subsequently installed shared component","modified shared component retained");
            // Realistic discovery: a game may be in any additional Steam library and installed with any Steam install-folder name. This synthetic fixture changes no Steam account or branch.
            string library=Path.Combine(temp,"SteamLibrary"), steamRoot=Path.Combine(temp,"Steam"), arbitraryInstall=Fixture(Path.Combine(library,"steamapps","common","任意安装名称"));
            // The manifest names an install folder that matches neither the default name nor
            // anything else the search could guess.
            Text(library,"steamapps/appmanifest_942970.acf","\"AppState\" { \"installdir\" \"任意安装名称\" }");
            // Backslashes are doubled because the library file escapes them and
            // SteamDiscovery.Unescape reverses that.
            Text(steamRoot,"steamapps/libraryfolders.vdf","\"libraryfolders\" { \"1\" { \"path\" \""+library.Replace(@"\",@"\\")+"\" } }");
            Check(SteamDiscovery.FindGames(new[]{steamRoot}).SequenceEqual(new[]{arbitraryInstall}),"additional Steam library and manifest install name");
            // In the legacy format a numeric key maps straight to the library path; the escaped
            // D:\\Library must come back as D:\Library.
            Check(SteamDiscovery.LibraryPaths("\"1\" \"D:\\\\Library\"").Single()==@"D:\Library","legacy library format");
            // An installdir that climbs out of steamapps/common must be dropped, leaving no
            // candidates rather than an escaped path.
            Text(library,"steamapps/appmanifest_942970.acf","\"installdir\" \"../../outside\""); Check(SteamDiscovery.FindGames(new[]{steamRoot}).Count==0,"invalid app manifest path rejected");
            TestRunningGame(engine,temp); TestLinkedDirectory(engine,temp); TestDriveRoot(engine,temp);
            // Reaching this line means no check threw; the count reports how many passed.
            Console.WriteLine("PASS: "+_checks+" installer checks; isolated fixtures, no real game changes."); return 0;
        } finally { engine.BeforeWrite=null; string full=Path.GetFullPath(temp), baseTemp=Path.GetFullPath(Path.GetTempPath()).TrimEnd('\\')+"\\"; if(!full.StartsWith(baseTemp+"UnheardSetupTests-",StringComparison.OrdinalIgnoreCase)) throw new IOException("Unsafe test cleanup path."); Directory.Delete(full,true); }
    }
    static void TestRunningGame(PackageEngine engine,string temp){
        string game=Fixture(Path.Combine(temp,"RunningGame")), copiedExe=Path.Combine(game,"Unheard.exe");
        // The running setup executable is copied in as Unheard.exe, so a real process with the
        // game's file name runs from the game folder.
        File.Copy(Assembly.GetExecutingAssembly().Location,copiedExe,true);
        ProcessStartInfo start=new ProcessStartInfo(copiedExe){UseShellExecute=false,CreateNoWindow=true,RedirectStandardInput=true,RedirectStandardOutput=true};
        using(Process process=Process.Start(start)){
            // While that process lives, install and uninstall must both throw and leave every file
            // untouched.
            try{ Check(PackageEngine.GameRunning(game),"matching running game detected"); var before=Snapshot(game);
                Rejected(()=>engine.Install(game),"installation blocked while game runs"); Rejected(()=>engine.Uninstall(game),"uninstallation blocked while game runs"); Check(Equal(before,Snapshot(game)),"running game remains untouched"); }
            finally{ process.StandardInput.WriteLine("4"); process.StandardInput.Flush(); if(!process.WaitForExit(10000)){ process.Kill(); process.WaitForExit(); } }
        }
    }
    static void TestLinkedDirectory(PackageEngine engine,string temp){
        string game=Fixture(Path.Combine(temp,"LinkGame")), destination=Path.Combine(temp,"LinkDestination"); Directory.CreateDirectory(destination);
        string link=Path.Combine(game,"BepInEx");
        // mklink /J replaces the fixture's BepInEx folder with a junction to a directory outside
        // the game, created through cmd because it is a shell built-in.
        ProcessStartInfo start=new ProcessStartInfo(Path.Combine(Environment.SystemDirectory,"cmd.exe"),"/c mklink /J \""+link+"\" \""+destination+"\"") {UseShellExecute=false,CreateNoWindow=true,RedirectStandardOutput=true};
        using(Process process=Process.Start(start)){ process.WaitForExit(); if(process.ExitCode!=0) throw new IOException("Could not create the isolated junction test."); }
        try{
            Rejected(()=>engine.Install(game),"junction cannot redirect installation outside game");
            // Install must not have written anything through the junction into the outside
            // directory.
            Check(!Directory.EnumerateFileSystemEntries(destination).Any(),"external junction target untouched");
            // Removing the target leaves a dangling junction, which must also make install fail.
            Directory.Delete(destination,false);
            Rejected(()=>engine.Install(game),"dangling junction cannot redirect installation");
        } finally { if(!Path.GetFullPath(link).StartsWith(Path.GetFullPath(temp)+"\\",StringComparison.OrdinalIgnoreCase)) throw new IOException("Unsafe test link path."); Directory.Delete(link,false); }
    }
    static void TestDriveRoot(PackageEngine engine,string temp){
        // Takes the first drive letter in a fixed range of eleven that has no root directory, so
        // an existing volume is never remapped.
        string drive=Enumerable.Range(80,11).Select(n=>((char)n)+":").FirstOrDefault(d=>!Directory.Exists(d+"\\")); if(drive==null) throw new IOException("No free drive for root-directory test.");
        string target=Fixture(Path.Combine(temp,"DriveRoot")); RunSubst(drive+" \""+target+"\"");
        // The engine works on the mapped drive root while snapshots read the underlying folder, so
        // both views must agree.
        try{ string reason; string root=drive+"\\"; Check(PackageEngine.ValidateGame(root,out reason),"game directly in volume root"); var before=Snapshot(target); engine.Install(root); engine.Uninstall(root); Check(Equal(before,Snapshot(target)),"drive-root install/uninstall preserves unrelated files"); }
        finally{ RunSubst(drive+" /D"); }
    }
    /// <summary>
    /// A non-zero exit from subst aborts the test, whether mapping or removing the drive letter.
    /// </summary>
    static void RunSubst(string arguments){ ProcessStartInfo start=new ProcessStartInfo(Path.Combine(Environment.SystemDirectory,"subst.exe"),arguments){UseShellExecute=false,CreateNoWindow=true}; using(Process process=Process.Start(start)){ process.WaitForExit(); if(process.ExitCode!=0) throw new IOException("Test drive mapping failed."); } }
}
}
