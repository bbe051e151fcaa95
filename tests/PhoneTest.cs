using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AttendeTrack.Tests
{
    /// <summary>
    /// Each test starts the app on the phone stand-in, with a new data folder, pointed at a free
    /// port.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        readonly int port;
        protected Phone.Phone phone;

        protected PhoneTest()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Environment.SetEnvironmentVariable("ATTENDETRACK_ENDPOINT", $"http://127.0.0.1:{port}/");
        }

        protected string Start()
        {
            phone = new Phone.Phone();
            return phone.Screen;
        }

        protected string Run(string command) => phone.Run(command);

        // The number of the first view on the screen whose line holds the text.
        string Number(string text) => Regex.Match(phone.Screen, @"(\d+)\. [^\n]*" + Regex.Escape(text)).Groups[1].Value;

        protected string Tap(string text) => Run("tap " + Number(text));

        protected string Type(string text, string typed) => Run($"type {Number(text)} {typed}");

        public void Dispose()
        {
        }
    }
}
