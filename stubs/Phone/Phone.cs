// Stand-in for the phone, which these machines lack: it plays Xamarin.Forms' platform part (main
// thread, timers, page appearance, alerts), the screen and touch as text, the camera (each badge is
// drawn and read again with ZXing.Net) and the vibration, and starts the app as a launcher would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AttendeTrack;
using AttendeTrack.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public class Phone : IPlatformServices, ISystemResourcesProvider, IHaptics
    {
        readonly MainThread mainThread = new MainThread();
        readonly StringBuilder printed = new StringBuilder();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        List<Element> views = new List<Element>();
        Page shown;

        public App App { get; private set; }
        public string Screen { get; private set; }

        public Phone()
        {
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IHaptics>(this);
            MessagingCenter.Unsubscribe<Page, AlertArguments>(nameof(Phone), Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(nameof(Phone), Page.AlertSignalName, (page, alert) => alerts.Add(alert));
            Do(() => { App = new App(); return Task.CompletedTask; });
        }

        /// <summary>
        /// Runs one command on the main thread, waits until the work it started has settled, and
        /// returns the screen.
        /// </summary>
        public string Run(string command)
        {
            string[] words = command.Trim().Split(' ', 3);
            string button = string.Join(" ", words.Skip(1));
            int.TryParse(words.ElementAtOrDefault(1), out int number);
            Element view = number > 0 && number <= views.Count ? views[number - 1] : null;
            switch (words[0])
            {
                case "tap" when view is Button tappedButton:
                    return Do(tappedButton.SendClicked);
                case "tap" when view is Switch toggle:
                    return Do(() => toggle.IsToggled = !toggle.IsToggled);
                case "tap" when view is View tapped:
                    return Do(() => tapped.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(tap => tap.SendTapped(tapped)));
                case "type" when view is InputView input:
                    return Do(() => input.Text = words.ElementAtOrDefault(2) ?? "");
                case "scan" when words.Length > 1:
                    return Do(() => Camera(words[1], words.ElementAtOrDefault(2) ?? "CODE_128"));
                case "answer" when alerts.Count > 0 && (button == alerts[0].Accept || button == alerts[0].Cancel):
                    AlertArguments alert = alerts[0];
                    alerts.RemoveAt(0);
                    return Do(() => alert.SetResult(button == alert.Accept));
                case "back":
                    return Do(() => Application.Current.MainPage.SendBackButtonPressed());
            }
            printed.AppendLine("(nothing happens: " + command + ")");
            return Do(() => { });
        }

        public string Do(Action work)
        {
            return Do(() => { work(); return Task.CompletedTask; });
        }

        /// <summary>
        /// Runs app code on the main thread as the platform would, then shows the screen once it
        /// has settled.
        /// </summary>
        public string Do(Func<Task> work)
        {
            SynchronizationContext caller = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            try
            {
                mainThread.Post(async state => await work(), null);
                // Settled: nothing queued, and no async void method is running, or an alert waits.
                while (mainThread.RunNext(mainThread.Running == 0 || alerts.Count > 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(100)))
                {
                    ShowPage();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(caller);
            }
            return Screen = Draw();
        }

        void ShowPage()
        {
            Page page = Application.Current?.MainPage;
            while (page is IPageContainer<Page> container)
            {
                page = container.CurrentPage;
            }
            if (page != shown)
            {
                shown?.SendDisappearing();
                shown = page;
                if (page != null)
                {
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
            }
        }

        // The camera: the badge is drawn in its format, and the frame read under the scanner's options.
        void Camera(string code, string format)
        {
            ZXingScannerView camera = views.OfType<ZXingScannerView>().FirstOrDefault();
            if (camera == null || !camera.IsScanning || !camera.IsAnalyzing)
            {
                printed.AppendLine("(no camera is scanning)");
                return;
            }
            var writer = new BarcodeWriterPixelData { Format = Enum.Parse<BarcodeFormat>(format) };
            writer.Options.Width = 400;
            writer.Options.Height = 160;
            ZXing.Rendering.PixelData frame = writer.Write(code);
            var reader = new BarcodeReaderGeneric();
            reader.Options.PossibleFormats = camera.Options.PossibleFormats;
            Result result = reader.Decode(new RGBLuminanceSource(frame.Pixels, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
            if (result == null)
            {
                printed.AppendLine("(the camera reads nothing)");
                return;
            }
            // A frame is analysed only when a scan command draws one, and the options' delays are
            // never waited for, unlike a real scanner reading the camera continuously.
            camera.RaiseScanResult(result);
        }

        string Draw()
        {
            var screen = new StringBuilder(printed.ToString());
            printed.Clear();
            views = new List<Element>();
            screen.AppendLine(Environment.NewLine + "== " + shown?.Title + " ==");
            Draw(shown, screen);
            foreach (AlertArguments alert in alerts.Take(1))
            {
                IEnumerable<string> buttons = new[] { alert.Accept, alert.Cancel }.Where(button => button != null);
                screen.AppendLine($"ALERT {alert.Title}: {alert.Message} [{string.Join("] [", buttons)}]");
            }
            return screen.ToString();
        }

        void Draw(Element element, StringBuilder screen)
        {
            if (element == null || element is VisualElement hidden && !hidden.IsVisible)
            {
                return;
            }
            string line = element switch
            {
                Label label => "label: " + label.Text,
                InputView input => "entry: " + input.Text,
                Button button => "button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"),
                Switch toggle => "switch: " + (toggle.IsToggled ? "on" : "off"),
                ZXingScannerView camera => "camera: " + (camera.IsScanning ? "scanning" : "off") + ", torch " + (camera.IsTorchOn ? "on" : "off"),
                _ => null
            };
            if (line != null)
            {
                views.Add(element);
                screen.AppendLine(views.Count + ". " + line);
            }
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is Grid)
            {
                children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
            }
            foreach (Element child in children.ToList())
            {
                Draw(child, screen);
            }
        }

        public void Scan()
        {
            printed.AppendLine("(vibrate)");
        }

        /// <summary>
        /// Returns an empty dictionary, where a real Xamarin.Forms platform fills it with its
        /// system styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public bool IsInvokeRequired => SynchronizationContext.Current != mainThread;
        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(state => action(), null);
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Delay(interval).ContinueWith(delay => BeginInvokeOnMainThread(() => { if (callback()) StartTimer(interval, callback); }));
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Device.RuntimePlatform becomes "Phone", matching neither iOS nor Android as it would on
        /// a real device.
        /// </summary>
        public string RuntimePlatform => "Phone";
        /// <summary>
        /// Always Light, where a real platform reports the theme the user has set.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        /// <summary>
        /// Every named colour is Color.Default here, where a real platform looks the name up among
        /// its system colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Every NamedSize gives 14 here, where real platforms return a different size for each.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        /// <summary>
        /// An empty request measures every view as zero by zero, where a real platform measures the
        /// native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        // A text screen has no animations, images or links to open.
        public Ticker CreateTicker() => throw new NotSupportedException();
        /// <summary>
        /// Both hash methods throw here, while real platforms return a hash of the input as a
        /// string.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }

    /// <summary>
    /// The main thread's queue. It counts the async void methods that are running, so the phone can
    /// tell when the work a command started has settled.
    /// </summary>
    class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int running;

        public int Running => running;

        public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));
        public override void OperationStarted() => Interlocked.Increment(ref running);
        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref running);
            queue.Add(() => { });
        }
        public override SynchronizationContext CreateCopy() => this;

        public bool RunNext(TimeSpan wait)
        {
            if (!queue.TryTake(out Action next, wait))
            {
                return false;
            }
            next();
            return true;
        }
    }

    static class Program
    {
        static void Main()
        {
            var phone = new Phone();
            Console.Write(phone.Screen);
            string command;
            while ((command = Console.ReadLine()) != null && command.Trim() != "quit")
            {
                Console.Write(phone.Run(command));
            }
        }
    }
}
