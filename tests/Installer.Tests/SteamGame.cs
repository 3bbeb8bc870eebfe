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
        public readonly string Game, Home;

        public SteamGame()
        {
            string steam = Path.Combine(temp, "Steam"), library = Path.Combine(temp, "SteamLibrary");
            Game = MakeGame(Path.Combine(library, "steamapps", "common", "任意 安装名"));
            Home = Path.Combine(temp, "home");
            Write(Path.Combine(library, "steamapps", "appmanifest_942970.acf"), "\"AppState\" { \"installdir\" \"任意 安装名\" }");
            Write(Path.Combine(steam, "steamapps", "libraryfolders.vdf"), "\"libraryfolders\" { \"1\" { \"path\" \"" + library + "\" } }");
            // Mono keeps its emulated registry under $HOME/.mono/registry; its C# shell writes SteamPath there.
            string script = Path.Combine(temp, "steam.cs");
            Write(script, "Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\Software\\Valve\\Steam\", \"SteamPath\", @\"" + steam + "\");");
            using (Process process = Start("csharp", script)) { process.StandardInput.Close(); process.WaitForExit(); Assert.Equal(0, process.ExitCode); }
        }

        /// <summary>The smallest folder ValidateGame accepts: Unheard.exe with MZ and PE i386 header bytes.</summary>
        public static string MakeGame(string root)
        {
            var exe = new byte[512]; exe[0] = 0x4d; exe[1] = 0x5a; exe[0x3c] = 0x80; exe[0x80] = 0x50; exe[0x81] = 0x45; exe[0x84] = 0x4c; exe[0x85] = 1;
            Write(Path.Combine(root, "Unheard.exe"), exe); Write(Path.Combine(root, "Unheard_Data/Managed/Assembly-CSharp.dll"), "game data"); Write(Path.Combine(root, "UnityPlayer.dll"), "engine");
            return root;
        }

        /// <summary>Answers the installer's prompts in turn. Standard input stays open, so the program must end by itself.</summary>
        public string Run(params string[] answers) { return Run(null, answers); }

        /// <summary>Run, with the program on the screen: each folder picker it opens, in turn, is typed the next of the keys.</summary>
        public string Run(Screen screen, string[] answers, params string[] pickerKeys)
        {
            using (Process process = Start("mono", "\"" + Exe + "\"", screen?.Display))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                bool exited = false, opened = true;
                try
                {
                    foreach (string answer in answers) process.StandardInput.WriteLine(answer);
                    process.StandardInput.Flush();
                    foreach (string keys in pickerKeys) opened = opened && screen.Type(keys);
                    exited = opened && process.WaitForExit(30000);
                }
                finally { if (!exited && !process.HasExited) process.Kill(); }
                Assert.True(exited && process.ExitCode == 0, (opened ? "The installer did not exit by itself:\n" : "A folder picker did not open:\n") + output.Result);
                return output.Result;
            }
        }

        Process Start(string program, string arguments, string display = null)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (display != null) start.EnvironmentVariables["DISPLAY"] = display;
            return Process.Start(start);
        }

        public void Put(string relative, string text) { Write(Path.Combine(Game, relative), text); }
        static void Write(string path, string text) { Write(path, Encoding.UTF8.GetBytes(text)); }
        static void Write(string path, byte[] bytes) { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllBytes(path, bytes); }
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
