/*
 * Bootstraps the Xamarin.Forms app: it loads app settings into ClientConfig, builds a LightInject
 * container, registers platform services, message handler factories, view models, pages and
 * notification types, then resolves view models to build the main tabbed page. The lifecycle
 * overrides broadcast start and stop messages over MessagingCenter for a long-running task. The
 * static Container is shared state that GetMainPage and OpenPrinterPage resolve from, so both need
 * the constructor to have run first. OpenPrinterPage swaps the root page for a printers navigation
 * page, first acquiring a token off the UI thread when sign-in is in progress.
 */
using Client.Mobile.Abstractions;
using Client.Mobile.Authentication;
using Client.Mobile.Config;
using Client.Mobile.Messages;
using Client.Mobile.Models;
using Client.Mobile.Notification;
using Client.Mobile.ViewModels;
using Client.Mobile.Views;
using LightInject;
using Talmevio.Network.Messaging;
using Talmevio.Network.Messaging.Messages;
using PCLAppConfig;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FileSystemStream = PCLAppConfig.FileSystemStream.PortableStream;

namespace Client.Mobile
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Assigned in the constructor; until then it is null, so GetMainPage or OpenPrinterPage
        /// called earlier throws NullReferenceException.
        /// </summary>
        public static ServiceContainer Container;

        public App()
        {
            InitializeComponent();
            // Settings are loaded only once, so constructing App again does not reinitialise the
            // configuration source.
            if (ConfigurationManager.AppSettings == null)
                ConfigurationManager.Initialise(FileSystemStream.Current);

            // Copied only when loading produced settings; otherwise ClientConfig keeps whatever
            // AppSettings it already had.
            if (ConfigurationManager.AppSettings != null)
                ClientConfig.AppSettings = ConfigurationManager.AppSettings;

            // With property injection off, dependencies reach resolved types only through their
            // constructors.
            Container = new ServiceContainer(new ContainerOptions { EnablePropertyInjection = false });
            // Must run before MainPage is built, because every GetInstance call below needs the
            // registrations made there.
            InitializeServices();

            // Built directly rather than resolved, so this root page is a different object from
            // the one GetMainPage returns.
            MainPage = new MainTabbedPage(
                Container.GetInstance<IMainViewModel>(),
                Container.GetInstance<IJobsViewModel>(),
                Container.GetInstance<IReleaseJobsViewModel>(),
                Container.GetInstance<IAccountViewModel>(),
                Container.GetInstance<IDevicesViewModel>(),
                Container.GetInstance<ILicencesViewModel>(),
                Container.GetInstance<IActiveTenantAccessor>(),
                Container.GetInstance<IApiClient>()
            );
        }

        private static void InitializeServices()
        {
            // These go to Xamarin's DependencyService, not to Container, so they are looked up
            // through DependencyService rather than injected.
            DependencyService.Register<ISnackbar>();
            DependencyService.Register<IAuthenticator>();
            DependencyService.Register<Services.IClosingService>();
            DependencyService.Register<Services.IVersionService>();
            DependencyService.Register<IMessage>();
            DependencyService.Register<IKeyboardHelper>();

            //Configuration Service
            Container.RegisterInstance<IMessageHandlerFactory<Models.Configuration>>(new MessageHandlerFactory<Models.Configuration>(ClientConfig.ConfigurationService), "configService");

            //GraphApi Service
            Container.RegisterInstance<IMessageHandlerFactory<GraphApi>>(
                new MessageHandlerFactory<GraphApi>(
                    ClientConfig.GraphResourceUri));
            // Registered as one shared instance, unlike the user token accessor below, which the
            // container builds from its type.
            Container.RegisterInstance<ITokenAccessor<GraphTokenAccessor>>(
                new XamarinGraphTokenAccessor());

            //Individual User Service
            Container.Register<ITokenAccessor<UserTokenAccessor>, XamarinUserTokenAccessor>();

            //Tenant Service
            Container.Register<IActiveTenantAccessor, ActiveTenantAccessor>();


            //Cloud Print Service
            //For retrieving jobs
            Container.RegisterInstance<IMessageHandlerFactory<UniqueJob>>(
                new MessageHandlerFactory<UniqueJob>(
                    ClientConfig.PrintingService));
            // Factories are keyed by payload type: jobs and documents share the printing service
            // endpoint, while devices, printers and plain strings use the printers service
            // endpoint.
            Container.RegisterInstance<IMessageHandlerFactory<UniqueDevice>>(
                new MessageHandlerFactory<UniqueDevice>(
                    ClientConfig.PrintersService));

            //For sending jobs
            Container.RegisterInstance<IMessageHandlerFactory<UniqueDocument>>(
                new MessageHandlerFactory<UniqueDocument>(
                    ClientConfig.PrintingService));
            Container.RegisterInstance<IMessageHandlerFactory<UniquePrinter>>(
                new MessageHandlerFactory<UniquePrinter>(
                    ClientConfig.PrintersService));

            // Common handlers
            // invite requests
            Container.RegisterInstance<IMessageHandlerFactory<AccountInfo>>(
                new MessageHandlerFactory<AccountInfo>(
                    ClientConfig.AuthResourceUri));
            // remove user from account
            Container.RegisterInstance<IMessageHandlerFactory<string>>(
                new MessageHandlerFactory<string>(
                    ClientConfig.PrintersService));

            // Registered by type without a lifetime, so LightInject creates a new view model on
            // each resolve; OpenPrinterPage's main view model is not the one passed to the root
            // page.
            Container.Register<IAccountViewModel, AccountViewModel>();
            Container.Register<IDevicesViewModel, DevicesViewModel>();
            Container.Register<IDocumentsViewModel, DocumentsViewModel>();
            Container.Register<IJobsViewModel, JobsViewModel>();
            Container.Register<IReleaseJobsViewModel, ReleaseJobsViewModel>();
            Container.Register<IMainViewModel, MainViewModel>();
            Container.Register<IPrintersViewModel, PrintersViewModel>();
            Container.Register<IQrViewModel, QrViewModel>();
            Container.Register<ILicencesViewModel, LicensesViewModel>();

            // After this, the shared IApiClient is created eagerly from the user token accessor
            // and string handler factory, so those two registrations must stay above it.
            Container.Register<IHandleStatusUpdateTask, HandleStatusUpdateTask>();

            // The HttpHandler, common to all
            Container.RegisterInstance<IApiClient>(
                new AuthWebClient(Container.GetInstance<ITokenAccessor<UserTokenAccessor>>(),
                                  Container.GetInstance<IMessageHandlerFactory<string>>()));

            Container.Register<PrintersPage>();
            Container.Register<MainTabbedPage>();
            Container.Register<PendingJobsPage>();

            // The action types are registered as themselves so they can be resolved by concrete
            // type.
            Container.Register<PrintJobStatusChangedAction>();
            Container.Register<NotificationMessageAction>();
            Container.Register<NoOpAction>();
            // PingFromCloudNotification is registered under both IMessagePresenter and
            // IMessageTranslator, so either interface resolves to that class.
            Container.Register<INotificationExecution<PrintJobStatusChangedAction>, PrintJobStatusChangedNotification>();
            Container.Register<IMessagePresenter, PingFromCloudNotification>();
            Container.Register<IMessageTranslator, PingFromCloudNotification>();
        }

        protected override void OnStart()
        {
            // Subscribers must match both the message type and this exact string key; OnResume
            // sends the same pair so the task restarts after OnSleep stops it.
            MessagingCenter.Send(new StartLongRunningTaskMessage(), "StartLongRunningTaskMessage");
        }

        protected override void OnSleep()
        {
            // Pairs with the start message sent from OnStart and OnResume.
            MessagingCenter.Send(new StopLongRunningTaskMessage(), "StopLongRunningTaskMessage");
        }
        
        protected override void OnResume()
        {
            MessagingCenter.Send(new StartLongRunningTaskMessage(), "StartLongRunningTaskMessage");
        }

        public static MainTabbedPage GetMainPage()
        {
            // Each call resolves a fresh page from the container, not the MainPage set in the
            // constructor.
            return App.Container.GetInstance<MainTabbedPage>();
        }

        /// <summary>
        /// Configures a resolved PrintersPage with the file details and an optional completion
        /// callback, wraps it in a navigation page styled from the main view model's UI colours,
        /// and makes it the app's root page.
        /// </summary>
        public static void OpenPrinterPage(string filepath, 
                                           string jobName, 
                                           string mimeType,
                                           Action onPrintPageFinished = null)
        {
            var printersPage = Container.GetInstance<PrintersPage>();
            printersPage.FilePath = filepath;
            printersPage.JobName = jobName;
            printersPage.MimeType = mimeType;
            printersPage.OnPageFinished = onPrintPageFinished;

            var mainViewModel = Container.GetInstance<IMainViewModel>();
            var printersNavPage = new NavigationPage(printersPage);
            printersNavPage.Title = "Printers";
            printersNavPage.BarBackgroundColor = mainViewModel.Ui.ColorDarkestGray;
            printersNavPage.BarTextColor = mainViewModel.Ui.ListViewHeaderTextColor;

            // The as-cast yields null if the registration at the top stops mapping to
            // XamarinUserTokenAccessor, and the next line would then throw.
            var auth = Container.GetInstance<ITokenAccessor<UserTokenAccessor>>() as XamarinUserTokenAccessor;
            if (auth.IsAuthenticating())
            {
                // Token acquisition runs off the UI thread. The picker is shown only after
                // AcquireTokenAsync completes, so it is reached signed in; a failed sign-in still
                // shows it, and its own load alerts any failure.
                Task.Run(async () =>  
                {
                    try
                    {
                        // CancellationToken.None means this wait cannot be cancelled from here.
                        await auth.AcquireTokenAsync(System.Threading.CancellationToken.None);
                    }
                    catch (Exception)
                    {
                    }
                    // The root page is replaced on the main thread because this code runs on a
                    // thread-pool thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Current.MainPage = printersNavPage;
                    });
                });
            }
            else
            {
                // Even here the assignment is posted, so the page switch happens after
                // OpenPrinterPage has returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.Current.MainPage = printersNavPage;
                });
            }
        }
    }
}
