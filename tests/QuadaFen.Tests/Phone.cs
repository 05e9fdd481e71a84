// Test helper: a phone with the app on it, as the host (stubs/QuadaFen.Host) joins them, driven by
// the host's commands in a process of its own, against a stand-in portal server in this process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using PortalServer;

namespace QuadaFen.Tests
{
    public sealed class Phone : IDisposable
    {
        public const string Dealer = "demo.dealer", DealerPassword = "Dealer#2024";
        public const string Customer = "EC_DEMOUSER", CustomerPassword = "Customer#2024";
        public const string Pin = "1357";

        readonly WebApplication server;
        readonly string data = Directory.CreateTempSubdirectory("quadafen-test-").FullName;

        public Phone(params string[] serverArgs)
        {
            server = PortalServer.Server.StartAsync("http://127.0.0.1:0", serverArgs).GetAwaiter().GetResult();
        }

        /// <summary>The stand-in portal's data; lock it while reading it.</summary>
        public Store Store => server.Store();

        /// <summary>Extra settings for the next run (e.g. QUADAFEN_OFFLINE).</summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Starts the app (with what the phone kept from earlier runs), runs the commands one by
        /// one and quits; returns what each command printed.
        /// </summary>
        public Screens Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + HostDll() + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["QUADAFEN_DATA"] = data;
            start.Environment["XDG_DATA_HOME"] = Path.Combine(data, "share");
            start.Environment["QUADAFEN_SERVER"] = server.Address();
            foreach (var setting in Settings)
                start.Environment[setting.Key] = setting.Value;
            using (var host = Process.Start(start))
            {
                var error = host.StandardError.ReadToEndAsync();
                foreach (var command in commands.Append("quit"))
                    host.StandardInput.WriteLine(command);
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEndAsync();
                if (!host.WaitForExit(180000))
                    host.Kill(true);
                return new Screens(output.Result + error.Result);
            }
        }

        /// <summary>The commands of the first start: consent, sign-in on the portal's page, a new PIN.</summary>
        public static string[] FirstStart(string user = Dealer, string password = DealerPassword) => new[]
        {
            "tap TermsCheckbox", "tap ShareThirdPartyCheckbox", "tap ShareOverseasCheckbox", "tap LoginButton",
            "web cwsUID=" + user + " password=" + password,
        }.Concat(EnterPin()).ToArray();

        public static IEnumerable<string> EnterPin(string pin = Pin) => pin.Select(digit => "tap " + digit);

        static string HostDll()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "QuadaFen.sln")))
                dir = dir.Parent;
            var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
            return Path.Combine(dir.FullName, "stubs", "QuadaFen.Host", "bin", configuration, "net10.0", "QuadaFen.Host.dll");
        }

        public void Dispose()
        {
            server.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(data, true);
        }
    }

    /// <summary>What the host printed, command by command (each command's part starts with "> command").</summary>
    public sealed class Screens
    {
        public string All { get; }
        readonly List<(string Command, string Text)> parts = new List<(string, string)>();

        public Screens(string all)
        {
            All = all;
            string command = "";
            var text = new System.Text.StringBuilder();
            foreach (var line in all.Split('\n'))
            {
                if (line.StartsWith("> "))
                {
                    parts.Add((command, text.ToString()));
                    command = line.Substring(2).TrimEnd('\r');
                    text.Clear();
                }
                else
                    text.AppendLine(line.TrimEnd('\r'));
            }
            parts.Add((command, text.ToString()));
        }

        /// <summary>What the last run of the command printed.</summary>
        public string After(string command) =>
            parts.LastOrDefault(p => p.Command == command).Text ?? throw new Xunit.Sdk.XunitException("no \"" + command + "\" in:\n" + All);

        /// <summary>What the last command before quit printed.</summary>
        public string Last => parts[parts.Count - 2].Text;

        public override string ToString() => All;
    }
}
