using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AttendeTrack.Views;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AttendeTrack.Tests
{
    /// <summary>
    /// Each test starts the app on the phone stand-in, with a new data folder, pointed at a port
    /// where the server stand-in runs in-process once StartServer is called.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        readonly int port;
        protected EventServer.EventServer server;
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

        protected void StartServer(string eventFile = "lead.json")
        {
            server = new EventServer.EventServer(port, Path.Combine(AppContext.BaseDirectory, eventFile));
        }

        protected string Start()
        {
            phone = new Phone.Phone();
            return phone.Screen;
        }

        /// <summary>
        /// Behind the licence check: the typed key is refused, then the server's options and event
        /// are loaded and a home screen replaces Login, as Login does after a good key.
        /// </summary>
        protected string Home(string eventFile = "lead.json")
        {
            StartServer(eventFile);
            Start();
            Type("entry:", "EXPO1234");
            Tap("Log in");
            Run("answer Ok");
            return phone.Do(async () =>
            {
                await phone.App.priviLinService.LoadQualifiers();
                INavigation navigation = phone.App.MainPage.Navigation;
                await navigation.PushAsync(new HomeScreen(await phone.App.priviLinService.loadEventInfoAsync()));
                navigation.RemovePage(navigation.NavigationStack[0]);
            });
        }

        protected string Run(string command) => phone.Run(command);

        // The number of the first view on the screen whose line holds the text.
        string Number(string text) => Regex.Match(phone.Screen, @"(\d+)\. [^\n]*" + Regex.Escape(text)).Groups[1].Value;

        protected string Tap(string text) => Run("tap " + Number(text));

        protected string Type(string text, string typed) => Run($"type {Number(text)} {typed}");

        protected string Scan(string barcode, params string[] qualifiers)
        {
            Run("scan " + barcode);
            Array.ForEach(qualifiers, qualifier => Tap(qualifier));
            return Tap("Complete");
        }

        // Runs app code on the phone's main thread and returns what it read.
        protected T Read<T>(Func<Task<T>> read)
        {
            T value = default;
            phone.Do(async () => value = await read());
            return value;
        }

        public void Dispose() => server?.Dispose();
    }
}
