using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// A game folder in an additional Steam library, the Steam folder whose libraryfolders.vdf
    /// names that library, and a HOME of its own whose registry names the Steam folder. Run starts
    /// the built installer against them as a user does.
    /// </summary>
    public sealed class SteamGame : IDisposable
    {
        static readonly string Exe = typeof(SteamGame).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Installer").Value;
        readonly string temp = Path.Combine(Path.GetTempPath(), "InstallerTests-" + Guid.NewGuid().ToString("N"));
        public readonly string Game;

        public SteamGame()
        {
            string steam = Path.Combine(temp, "Steam"), library = Path.Combine(temp, "SteamLibrary");
            Game = Path.Combine(library, "steamapps", "common", "任意 安装名");
            // The smallest folder ValidateGame accepts: Unheard.exe with MZ and PE i386 header bytes.
            var exe = new byte[512]; exe[0] = 0x4d; exe[1] = 0x5a; exe[0x3c] = 0x80; exe[0x80] = 0x50; exe[0x81] = 0x45; exe[0x84] = 0x4c; exe[0x85] = 1;
            Put("Unheard.exe", exe); Put("Unheard_Data/Managed/Assembly-CSharp.dll", "game data"); Put("UnityPlayer.dll", "engine");
            Write(Path.Combine(library, "steamapps", "appmanifest_942970.acf"), "\"AppState\" { \"installdir\" \"任意 安装名\" }");
            Write(Path.Combine(steam, "steamapps", "libraryfolders.vdf"), "\"libraryfolders\" { \"1\" { \"path\" \"" + library + "\" } }");
            // Mono keeps its emulated registry under $HOME/.mono/registry; its C# shell writes SteamPath there.
            string script = Path.Combine(temp, "steam.cs");
            Write(script, "Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\Software\\Valve\\Steam\", \"SteamPath\", @\"" + steam + "\");");
            using (Process process = Start("csharp", script)) { process.StandardInput.Close(); process.WaitForExit(); Assert.Equal(0, process.ExitCode); }
        }

        /// <summary>Answers the installer's prompts in turn. Standard input stays open, so the program must end by itself.</summary>
        public string Run(params string[] answers)
        {
            using (Process process = Start("mono", "\"" + Exe + "\""))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                foreach (string answer in answers) process.StandardInput.WriteLine(answer);
                process.StandardInput.Flush();
                bool exited = process.WaitForExit(30000); if (!exited) process.Kill();
                Assert.True(exited && process.ExitCode == 0, "The installer did not exit by itself:\n" + output.Result);
                return output.Result;
            }
        }

        Process Start(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            start.EnvironmentVariables["HOME"] = Path.Combine(temp, "home");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        public void Put(string relative, string text) { Put(relative, Encoding.UTF8.GetBytes(text)); }
        void Put(string relative, byte[] bytes) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Game, relative))); File.WriteAllBytes(Path.Combine(Game, relative), bytes); }
        static void Write(string path, string text) { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllText(path, text); }
        public bool Exists(string relative) { return File.Exists(Path.Combine(Game, relative)); }
        public string Read(string relative) { return File.ReadAllText(Path.Combine(Game, relative)); }
        public void Delete(string relative) { File.Delete(Path.Combine(Game, relative)); }

        /// <summary>Every file in the game folder with its content's hash.</summary>
        public Dictionary<string, string> Snapshot()
        {
            using (var sha = SHA256.Create())
                return Directory.GetFiles(Game, "*", SearchOption.AllDirectories).ToDictionary(p => p.Substring(Game.Length), p => Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(p))));
        }

        public void Dispose() { Directory.Delete(temp, true); }
    }
}
