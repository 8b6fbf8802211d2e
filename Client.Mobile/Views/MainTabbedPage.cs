/*
 * Builds a three-tab shell for pending jobs, QR scanning and account, with the tab bar at the
 * bottom, and opens on the account tab. Each tab is wrapped in its own navigation page. The QR tab
 * starts on an empty placeholder page. Whenever that tab becomes current, camera permission is
 * checked and requested if needed. When permission is granted, the scanner page is pushed and the
 * placeholder removed, or a ReleaseJobsPage left on the stack is popped back to the scanner. A
 * denied or failed request shows an alert and switches to the account tab; lifecycle hooks start
 * and stop the scanner.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Client.Mobile.Authentication;
using Client.Mobile.Models;
using Client.Mobile.Resources;
using Client.Mobile.ViewModels;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using TabbedPage = Xamarin.Forms.TabbedPage;

namespace Client.Mobile.Views
{
    public class MainTabbedPage : TabbedPage
    {
        private readonly Xamarin.Forms.NavigationPage _pendingJobsPage;
        private readonly Xamarin.Forms.NavigationPage _scanQrPage;
        private readonly Xamarin.Forms.NavigationPage _accountPage;

        private readonly ScanQrPage _qRContentPage;
        private readonly ContentPage _emptyQRContentPage;

        public MainTabbedPage(IMainViewModel mainViewModel, IJobsViewModel jobsViewModel,
            IReleaseJobsViewModel releaseJobsViewModel, IAccountViewModel accountViewModel, IDevicesViewModel devicesViewModel, ILicencesViewModel licencesViewModel, IActiveTenantAccessor activeTenantAccessor, IApiClient apiClient)
        {
            BindingContext = mainViewModel;
            // With swiping disabled on Android, tabs change only by tapping the bar or by code
            // setting CurrentPage.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(this, false);
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetToolbarPlacement(this, ToolbarPlacement.Bottom);

            UnselectedTabColor = mainViewModel.Ui.ColorDarkGray;
            SelectedTabColor = mainViewModel.Ui.ColorBlue;
            BarBackgroundColor = mainViewModel.Ui.ColorLightGray;

            _pendingJobsPage = new Xamarin.Forms.NavigationPage(new PendingJobsPage(jobsViewModel, activeTenantAccessor))
            {
                IconImageSource = mainViewModel.Ui.IconJobs,
                BarBackgroundColor = mainViewModel.Ui.ColorDarkestGray,
                BarTextColor = mainViewModel.Ui.ListViewHeaderTextColor
            };

            // The placeholder is the QR tab's initial root; the scanner page is kept aside and
            // pushed only after camera permission is granted.
            _emptyQRContentPage = new ContentPage();
            // The scanner gets a factory so it can build a ReleaseJobsPage for each scanned
            // device.
            _qRContentPage = new ScanQrPage(releaseJobsViewModel, devicesViewModel, (device) =>
            {
                return CreateReleaseJobsPage(releaseJobsViewModel, device);
            }, apiClient);
            _scanQrPage = new Xamarin.Forms.NavigationPage(_emptyQRContentPage)
            {
                IconImageSource = mainViewModel.Ui.IconQr,
                BarBackgroundColor = mainViewModel.Ui.ColorDarkestGray,
                BarTextColor = mainViewModel.Ui.ListViewHeaderTextColor
            };

            _accountPage = new Xamarin.Forms.NavigationPage(new AccountPage(accountViewModel, _scanQrPage, licencesViewModel))
            {
                IconImageSource = mainViewModel.Ui.IconAccount,
                BarBackgroundColor = mainViewModel.Ui.ColorDarkestGray,
                BarTextColor = mainViewModel.Ui.ListViewHeaderTextColor
            };

            Children.Add(_pendingJobsPage);
            Children.Add(_scanQrPage);
            Children.Add(_accountPage);
            // Opening on the account tab means no camera permission check runs during
            // construction.
            CurrentPage = _accountPage;
        }

        private ReleaseJobsPage CreateReleaseJobsPage(IReleaseJobsViewModel releaseJobsViewModel, UniqueDevice device)
        {
            // A new controller is built on every call, so each ReleaseJobsPage has its own
            // expired-page alert.
            var expirationController = new ViewExpirationController(new AlertConfig
            {
                Title = StringResources.PageExpiredTitle,
                Message = StringResources.PrintJobPageExpiredMessage,
                OkText = StringResources.AlertOkButton
            });
            return new ReleaseJobsPage(device, releaseJobsViewModel, expirationController);
        }

        public void NavigateToTab(Tab tab)
        {
            switch (tab)
            {
                case Tab.PENDING_JOBS_PAGE:
                    CurrentPage = _pendingJobsPage;
                    break;
                case Tab.QR_SCANNER_PAGE:
                    CurrentPage = _scanQrPage;
                    break;
                case Tab.ACCOUNT_PAGE:
                    CurrentPage = _accountPage;
                    break;
                default:
                    // An unhandled tab throws before the main page is replaced.
                    throw new Exception($"Page for tab {tab} does not exist");
            }

            // After selecting the tab, this tabbed shell is made the application's root page,
            // whatever page was there before.
            Xamarin.Forms.Application.Current.MainPage = this;
        }

        public void OnAppFocus()
        {
            // Restarts the camera when the app regains focus; OnAppEnteringBackground stops it.
            _qRContentPage?.StartScanning();
        }

        public void OnAppEnteringBackground()
        {
            _qRContentPage?.StopScanning();
        }

        private void ShowQRPage()
        {
            // Runs on the main thread because TryGetPermission reaches this from inside Task.Run.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The scanner is the root only after the placeholder has been removed, so on later
                // visits only a leftover ReleaseJobsPage is popped to return to the scanner.
                if (_scanQrPage.RootPage == _qRContentPage)
                {
                    //Only pop the top page (there will never be more than 2, because when pushing a new page we delete _emptyQRContentPage from the stack)
                    if (_scanQrPage.Navigation.NavigationStack.Any((p) => p.GetType() == typeof(ReleaseJobsPage)))
                    {
                        await _scanQrPage.Navigation.PopAsync(true);
                    }
                }
                else
                {
                    // On the first visit the stack becomes placeholder, then scanner; removing the
                    // placeholder makes the scanner the root.
                    await _scanQrPage.PushAsync(_qRContentPage);

                    //Cleanup _emptyQRContentPage once we've pushed a new page
                    _scanQrPage.Navigation.RemovePage(_emptyQRContentPage);
                }
            });
        }

        public void OnCameraPermissionDenied()
        {
            // The alert is not awaited, so the switch to the account tab happens right away.
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(StringResources.AlertCameraPermissionTitle,
                    StringResources.AlertCameraPermissionMessage,
                    StringResources.AlertOkButton);
                NavigateToTab(Tab.ACCOUNT_PAGE);
            });
        }

        private async void TryGetPermission()
        {
            try
            {
                // Because the request runs on a background task, both outcome handlers dispatch
                // back to the main thread themselves.
                await Task.Run(async () =>
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });

                    // Any status other than Granted counts as denied.
                    if (results[Permission.Camera] == PermissionStatus.Granted)
                    {
                        ShowQRPage();
                    }
                    else
                    {
                        OnCameraPermissionDenied();
                    }
                });
            }
            catch (Exception)
            {
                // An exception from the request is handled like a denial.
                OnCameraPermissionDenied();
            }
        }

        protected override async void OnCurrentPageChanged()
        {
            if (CurrentPage == _scanQrPage)
            {
                // This checks the status without prompting; a request is made only when permission
                // is not yet granted. TryGetPermission is async void and is not awaited.
                var permission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (permission == PermissionStatus.Granted)
                {
                    ShowQRPage();
                }
                else
                {
                    TryGetPermission();
                }
            }

            // The base handler runs only after the permission status check has completed.
            base.OnCurrentPageChanged();
        }
    }
}
