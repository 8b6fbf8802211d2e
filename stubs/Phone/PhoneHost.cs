// Stand-in for the phone that runs the app (its Android/iOS head is not in the project): installs the
// platform, registers the platform services, starts App, sends the page lifecycle a phone sends, runs
// the background status task, and takes the user's touches as commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LightInject;
using Client.Mobile;
using Client.Mobile.Abstractions;
using Client.Mobile.Messages;
using Client.Mobile.Services;
using Client.Mobile.Views;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class PhoneSettings
    {
        /// <summary>
        /// The user who signs in on this phone; one of the cloud's users.
        /// </summary>
        public string User { get; set; }

        public PermissionStatus CameraPermission { get; set; } = PermissionStatus.Granted;

        public string PreferencesFile { get; set; } = "phone-preferences.json";
    }

    /// <summary>
    /// An alert on the screen, waiting for ok, or for yes or no.
    /// </summary>
    public class Alert
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Accept { get; set; }

        public string Cancel { get; set; }

        public TaskCompletionSource<bool> Answer { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public sealed class PhoneHost
    {
        private readonly List<Page> _visiblePages = new List<Page>();
        private readonly Snackbar _snackbar;
        private CancellationTokenSource _statusTaskCancellation;

        public PhoneHost(PhoneSettings settings, TextWriter output)
        {
            Settings = settings;
            Output = output;
            MainThread = new MainThread();
            Screen = new Screen(this);
            _snackbar = new Snackbar(this);
        }

        public PhoneSettings Settings { get; }

        public TextWriter Output { get; }

        public MainThread MainThread { get; }

        public Screen Screen { get; }

        public App App { get; private set; }

        public List<Alert> Alerts { get; } = new List<Alert>();

        public void Print(string line)
        {
            lock (Output) Output.WriteLine(line);
        }

        /// <summary>
        /// Installs the platform and the phone's services, then creates and starts the app, all on
        /// the main thread.
        /// </summary>
        public Task StartAsync() => MainThread.InvokeAsync(() =>
        {
            Xamarin.Essentials.Preferences.FilePath = Settings.PreferencesFile;
            Xamarin.Essentials.DeviceDisplay.MainDisplayInfo = new Xamarin.Essentials.DisplayInfo(1920);
            Device.PlatformServices = new PlatformServices(MainThread, Print);
            Device.Info = new ScreenInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            DependencyService.RegisterSingleton<IAuthenticator>(new Authenticator(this));
            DependencyService.RegisterSingleton<ISnackbar>(_snackbar);
            DependencyService.RegisterSingleton<IMessage>(new Toast(this));
            DependencyService.RegisterSingleton<IVersionService>(new VersionService());
            DependencyService.RegisterSingleton<IClosingService>(new ClosingService());
            DependencyService.RegisterSingleton<IKeyboardHelper>(new KeyboardHelper());
            UserDialogs.Instance = new Dialogs(this);
            CrossPermissions.Current = new Permissions(this);

            // DisplayAlert calls from pages are not shown as a modal dialog, as on a phone, but
            // become a printed line queued in Alerts; each waits until an ok, yes or no command
            // answers it, and the first one queued is always answered first.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, async (page, arguments) =>
                arguments.SetResult(await ShowAlert(arguments.Title, arguments.Message, arguments.Accept, arguments.Cancel)));
            MessagingCenter.Subscribe<StartLongRunningTaskMessage>(this, nameof(StartLongRunningTaskMessage), _ => StartStatusTask());
            MessagingCenter.Subscribe<StopLongRunningTaskMessage>(this, nameof(StopLongRunningTaskMessage), _ => _statusTaskCancellation?.Cancel());
            // Appearing and Disappearing are sent only when the main thread's queue has run empty,
            // by comparing the chain of current pages, not at the moment a renderer shows or hides
            // a page as on a phone; modal pages are never in that chain, so they get neither event
            // here.
            MainThread.Idle += SendLifecycle;

            App = new App();
            App.SendStart();
        });

        public Task<bool> ShowAlert(string title, string message, string accept, string cancel)
        {
            var alert = new Alert { Title = title, Message = message, Accept = accept, Cancel = cancel };
            lock (Alerts) Alerts.Add(alert);
            Print($"[alert] {title}: {message} ({(accept == null ? "ok" : "yes/no")})");
            return alert.Answer.Task;
        }

        private void StartStatusTask()
        {
            _statusTaskCancellation?.Cancel();
            var cancellation = _statusTaskCancellation = new CancellationTokenSource();
            var task = App.Container.GetInstance<IHandleStatusUpdateTask>();
            Task.Run(async () =>
            {
                try
                {
                    await task.RunHandleStatusUpdate(cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Print("[status task] " + e.Message);
                }
            });
        }

        /// <summary>
        /// Sends Disappearing to the pages no longer on screen and Appearing to those now on it, as a
        /// phone does when the main page, tab or navigation stack changes.
        /// </summary>
        private void SendLifecycle()
        {
            var visible = new List<Page>();
            for (var page = Application.Current?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                visible.Add(page);
            }

            if (visible.SequenceEqual(_visiblePages)) return;
            foreach (var gone in _visiblePages.Where(p => !visible.Contains(p)).ToList())
            {
                gone.SendDisappearing();
            }

            var shown = visible.Where(p => !_visiblePages.Contains(p)).ToList();
            _visiblePages.Clear();
            _visiblePages.AddRange(visible);
            foreach (var page in shown)
            {
                // As the platform does once a page has its renderer: the page's own alerts
                // (DisplayAlert) are sent from then on.
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }

            Screen.Changed();
        }

        /// <summary>
        /// Runs one command of the user's on the main thread.
        /// </summary>
        public async Task ExecuteAsync(string command)
        {
            var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            await MainThread.InvokeAsync(() => Execute(words));
        }

        private void Execute(string[] words)
        {
            switch (words[0])
            {
                case "type": Screen.Type(int.Parse(words[1]), words.Length > 2 ? words[2] : ""); break;
                case "pick": Screen.Pick(int.Parse(words[1]), int.Parse(words[2])); break;
                case "tab":
                    var tabs = (TabbedPage)Application.Current.MainPage;
                    tabs.CurrentPage = tabs.Children[int.Parse(words[1])];
                    break;
                case "back": Back(); break;
                case "undo":
                    if (!_snackbar.Undo()) Print("nothing to undo");
                    break;
                case "ok":
                case "yes":
                case "no":
                    Answer(words[0]);
                    break;
                case "scan": Scan(words[1]); break;
                case "share": Share(words[1], words.Length > 2 ? words[2] : null); break;
                case "sleep":
                    App.SendSleep();
                    (Application.Current.MainPage as MainTabbedPage)?.OnAppEnteringBackground();
                    break;
                case "resume":
                    App.SendResume();
                    (Application.Current.MainPage as MainTabbedPage)?.OnAppFocus();
                    break;
                case "quit": Environment.Exit(0); break;
                default:
                    if (int.TryParse(words[0], out var number)) Screen.Tap(number);
                    else Print($"unknown command: {words[0]}");
                    break;
            }
        }

        private void Answer(string answer)
        {
            Alert alert;
            lock (Alerts)
            {
                alert = Alerts.FirstOrDefault();
                if (alert == null || (answer == "ok") != (alert.Accept == null))
                {
                    Print(alert == null ? "no alert to answer" : $"answer the alert with {(alert.Accept == null ? "ok" : "yes or no")}");
                    return;
                }

                Alerts.Remove(alert);
            }

            alert.Answer.SetResult(answer == "yes");
            Screen.Changed();
        }

        /// <summary>
        /// Pops the innermost navigation stack directly, so the page's OnBackButtonPressed is not
        /// asked first, as it is for the Android back button; with nothing to pop, the app is not
        /// sent to the background either.
        /// </summary>
        private void Back()
        {
            var navigation = Screen.VisiblePages().OfType<NavigationPage>().LastOrDefault();
            if (navigation != null && navigation.StackDepth > 1) navigation.PopAsync();
            else Print("nothing to go back to");
        }

        /// <summary>
        /// A camera frame for the scanner on screen, from a picture file.
        /// </summary>
        private void Scan(string file)
        {
            var scanner = Screen.Find<ZXing.Net.Mobile.Forms.ZXingScannerView>();
            if (scanner == null)
            {
                Print("the camera is not open");
                return;
            }

            using (var stream = File.OpenRead(file))
            {
                var image = StbImageSharp.ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                if (!scanner.HandleFrame(image.Data, image.Width, image.Height)) Print("[camera] no code found");
            }
        }

        /// <summary>
        /// Another app shares a file with this one.
        /// </summary>
        private void Share(string file, string mimeType)
        {
            var path = Path.GetFullPath(file);
            App.OpenPrinterPage(path, Path.GetFileName(path), mimeType ?? MimeTypeMap.GetMimeType(Path.GetExtension(path)),
                () => Application.Current.MainPage = App.GetMainPage());
        }
    }
}
