/*
 * Runs a game job end to end: GameSession hosts a StandInServer in this process on two loopback
 * ports with a temporary folder, and each Client is a separate dotnet process running Start.dll
 * with the server address, its own data folder and the pay port. A test drives a client by writing
 * commands to its standard input, then polls with "show" until the newly printed screen meets a
 * condition, failing with that screen and the client's error log after 20 seconds. Dispose kills
 * every client, stops the server and deletes the folder, so one session per test is expected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameServerStub;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// A job run as the user runs it: the stand-in server in this process on free loopback ports,
    /// and each client as the start's own process, driven by typed commands.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        /// <summary>
        /// Both ports are chosen once per session, so a StopServer and StartServer pair brings the
        /// server back on the same ports the clients were given.
        /// </summary>
        public readonly int Port = FreePort(), PayPort = FreePort();
        public StandInServer Server { get; private set; }
        private readonly List<Client> clients = new List<Client>();
        /// <summary>
        /// A fresh folder per session holds accounts.json and one data subfolder per client name;
        /// Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));

        public GameSession(bool withServer = true)
        {
            if (withServer) StartServer();
        }

        public void StartServer()
        {
            // The accounts file lets a stopped and started server know its players again.
            Directory.CreateDirectory(folder);
            Server = new StandInServer();
            Server.Start(Port, PayPort, Path.Combine(folder, "accounts.json"));
        }

        public void StopServer()
        {
            Server?.Stop();
            Server = null;
        }

        /// <summary>A client with its own data folder (PlayerPrefs); the same name reuses the folder.</summary>
        public Client NewClient(string name = "client", string channelName = "")
        {
            var client = new Client(Port, PayPort, Path.Combine(folder, name), channelName);
            // Every client is tracked, reused names included, so Dispose kills each process.
            clients.Add(client);
            return client;
        }

        public void Dispose()
        {
            foreach (var client in clients) client.Dispose();
            StopServer();
            // DirectoryNotFoundException is an IOException, so a folder that is already gone or
            // still in use is left without failing the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        public const string LoginForm = "Launcher/UIRoot/LoginPanel/Content/";

        /// <summary>On the built-in login screen: types account and password, clicks Register (or Log in), waits for the main panel.</summary>
        public static string SignIn(Client client, string account, string password = "pw", bool register = true)
        {
            // Typing waits for the Register button so the commands do not arrive before the login
            // form exists.
            client.WaitFor(LoginForm + "BuiltIn/Register");
            client.Type("type " + LoginForm + "Account " + account, "type " + LoginForm + "Password " + password,
                "click " + LoginForm + "BuiltIn/" + (register ? "Register" : "Login"));
            // Sign-in counts as done when the main panel shows the account as nick; for account
            // "ann" the screen must hold MainPanel/Player/Nick: "ann".
            return client.WaitFor("MainPanel/Player/Nick: \"" + account + "\"");
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port, read back from the bound endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public sealed class Client : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private readonly StringBuilder log = new StringBuilder();
        private int read;

        public Client(int port, int payPort, string data, string channelName)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false, WorkingDirectory = Path.GetTempPath(),
            };
            foreach (var arg in new[] { StartDll(), "127.0.0.1:" + port, data, payPort.ToString() }) info.ArgumentList.Add(arg);
            info.Environment["CHANNEL_NAME"] = channelName;
            process = Process.Start(info);
            // These handlers run on other threads, so output and log are only touched under their
            // locks.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Log { get { lock (log) return log.ToString(); } }

        public void Type(params string[] lines)
        {
            foreach (var line in lines) process.StandardInput.WriteLine(line);
            // Flushing makes the client see the lines at once rather than when the buffer fills.
            process.StandardInput.Flush();
        }

        /// <summary>Types `show` until the screen holds every text given; returns that screen.</summary>
        public string WaitFor(params string[] texts)
        {
            return WaitUntil(s => Array.TrueForAll(texts, s.Contains), "showed " + string.Join(", ", texts));
        }

        /// <summary>Types `show` until a screen holds `shown` (an anchor that proves the screen was printed) but none of `gone`.</summary>
        public string WaitGone(string shown, params string[] gone)
        {
            return WaitUntil(s => s.Contains(shown) && !Array.Exists(gone, s.Contains), "lost " + string.Join(", ", gone));
        }

        private string WaitUntil(Predicate<string> done, string what)
        {
            var deadline = DateTime.Now.AddSeconds(20);
            string screen = "";
            while (DateTime.Now < deadline && !process.HasExited)
            {
                Type("show");
                Thread.Sleep(400);
                // Only output printed since the last read is checked, so a screen from an earlier
                // command cannot satisfy a later wait; with 400 ms per round there are about 50
                // tries in 20 seconds.
                lock (output) { screen = output.ToString(read, output.Length - read); read = output.Length; }
                if (done(screen)) return screen;
            }
            // Assert.Fail throws, so the return after it is not reached.
            Assert.Fail("screen never " + what + "\n--- screen:\n" + screen + "\n--- log:\n" + Log);
            return screen;
        }

        /// <summary>Output printed since the last read (OpenURL lines and the like).</summary>
        public string Printed()
        {
            // Printed and WaitUntil share the read position, so text taken by one is not seen by
            // the other.
            lock (output) { var text = output.ToString(read, output.Length - read); read = output.Length; return text; }
        }

        public bool Quit()
        {
            Type("quit");
            // Gives the process up to 15 seconds to exit after "quit" and returns false if it is
            // still running.
            return process.WaitForExit(15000);
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree; InvalidOperationException covers a process
            // that exited between the check and the kill.
            if (!process.HasExited) { try { process.Kill(true); } catch (InvalidOperationException) { } }
            process.Dispose();
        }

        private static string StartDll()
        {
            // The build configuration is the folder above the test's own output folder: for a base
            // directory ending bin/Debug/net10.0/ the trimmed path's parent is "Debug".
            string config = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
            // Walks up from the test output until a start/bin/<config>/net10.0/Start.dll is found,
            // so the test and the client use the same configuration.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string dll = Path.Combine(dir.FullName, "start", "bin", config, "net10.0", "Start.dll");
                if (File.Exists(dll)) return dll;
            }
            throw new FileNotFoundException("start/bin/" + config + "/net10.0/Start.dll: build the solution first");
        }
    }
}
