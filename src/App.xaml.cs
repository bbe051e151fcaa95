/*
 * Sets the app up at start: a device id is made once and kept in the application properties next
 * to the licence key and display flag, both data services get one shared SQLite connection in
 * local app data, the vibration comes from the DependencyService, and the server client gets its
 * endpoint before Login shows.
 */
using System;
using System.IO;
using AttendeTrack.Services;
using AttendeTrack.Views;
using SQLite;
using Xamarin.Forms;

namespace AttendeTrack
{
    /// <summary>
    /// Keeps the licence key and settings in the app's properties, opens the local database and
    /// starts on the Login page.
    /// </summary>
    public partial class App : Application
    {
        public PriviLinService priviLinService;
        // Registered in the DependencyService by the phone's platform code.
        public IHaptics haptics;

        public string licenseKey
        {
            get { return Properties.TryGetValue("licenseKey", out object key) ? (string)key : null; }
            set { Properties["licenseKey"] = value; }
        }

        public bool displayQualifiers
        {
            // A missing entry means the flag was never set, so qualifiers show by default; only a
            // stored false hides them.
            get { return !Properties.TryGetValue("displayQualifiers", out object display) || (bool)display; }
            set { Properties["displayQualifiers"] = value; }
        }

        public string deviceId
        {
            // Indexing throws when the key is absent; the constructor adds it before anything can
            // read it.
            get { return (string)Properties["deviceId"]; }
        }

        public App()
        {
            InitializeComponent();

            if (!Properties.ContainsKey("deviceId"))
            {
                Properties["deviceId"] = Guid.NewGuid().ToString();
            }

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(folder);
            // Both services share this one connection, so scans and qualifiers live in the same
            // database file.
            ScanService.connection = QualifierService.connection = new SQLiteAsyncConnection(Path.Combine(folder, "AttendeTrack.db3"));

            haptics = DependencyService.Get<IHaptics>();
            // A set ATTENDETRACK_ENDPOINT replaces the default server address; the tests point it
            // at a local port.
            priviLinService = new PriviLinService(Environment.GetEnvironmentVariable("ATTENDETRACK_ENDPOINT") ?? "https://tracking-server.example/", this);

            loginPage();
        }

        public void loginPage()
        {
            MainPage = new NavigationPage(new Login());
        }
    }
}
