/*
 * Runs a camera QR scanner page that turns a scanned code into a device and, when the user may use
 * it and it has jobs, opens the release-jobs page for it. Appearing starts the camera and
 * analysis, and disappearing stops both. Each result is handled on the main thread: the code is
 * resolved to a device id through the API, the device is loaded, and LoadJobs checks access and
 * fills the shared jobs view model. A refusal or an exception shows an alert and restarts
 * scanning.
 */
using System;
using System.Linq;
using Client.Mobile.Authentication;
using Client.Mobile.Models;
using Client.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace Client.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQrPage : ContentPage
    {
        private readonly IReleaseJobsViewModel _jobsViewModel;
        private readonly IDevicesViewModel _devicesViewModel;
        /// <summary>
        /// Called only after LoadJobs has loaded the found device's jobs into _jobsViewModel.
        /// </summary>
        private readonly Func<UniqueDevice, ReleaseJobsPage> _releaseJobPageFactory;
        private readonly IApiClient _apiClient;

        public ScanQrPage(IReleaseJobsViewModel jobsViewModel, IDevicesViewModel devicesViewModel, Func<UniqueDevice, ReleaseJobsPage> releaseJobPageFactory, IApiClient apiClient)
        {
            _jobsViewModel = jobsViewModel;
            _devicesViewModel = devicesViewModel;
            _releaseJobPageFactory = releaseJobPageFactory;
            _apiClient = apiClient;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            StartScanning();
        }

        protected override void OnDisappearing()
        {
            zxing.IsAnalyzing = false;
            // The camera is switched off too; OnAppearing switches it on again.
            zxing.IsScanning = false;
            base.OnDisappearing();
        }

        public void StartScanning()
        {
            new Result("", new byte[32], new ResultPoint[3], BarcodeFormat.QR_CODE);
            if (zxing == null)
            {
                return;
            }
            zxing.IsAnalyzing = true;
            zxing.IsScanning = true;
        }

        public void StopScanning()
        {
            if (zxing == null)
            {
                return;
            }
            zxing.IsScanning = false;
            zxing.IsAnalyzing = false;
        }

        private void ZXingScannerView_OnOnScanResult(Result result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Stops analysing first, so that repeated reads of the same code don't start
                // overlapping lookups while this one is awaited; results queued before that find
                // analysing off and are dropped.
                if (!zxing.IsAnalyzing)
                {
                    return;
                }
                zxing.IsAnalyzing = false;

                try
                {
                    // Only the text after the last '/' is used, so "a/b/abc" and a bare "abc" both
                    // give "abc"; text without '/' is used whole.
                    var guidFromUri = result.Text.Split('/').Last();
                    // The segment may be a device id or a temporary id; the server answers with
                    // the device id used for the next lookup.
                    var deviceId = await _apiClient.GetAsync<string>("device/FindByIdOrTemporaryId/" + guidFromUri, System.Threading.CancellationToken.None);
                    var device = await _devicesViewModel.GetItemAsync("device", deviceId, System.Threading.CancellationToken.None);
                    var (userHasAccess, errorMessage) = await LoadJobs(device);
                    if (userHasAccess)
                    {
                        var page = _releaseJobPageFactory(device);
                        // Analysis stays off after navigating away; OnAppearing turns it on again
                        // when the user comes back.
                        await Navigation.PushAsync(page);
                        return;
                    }

                    // A missing device, denied access or an empty job list restarts scanning, then
                    // shows the reason from LoadJobs.
                    StartScanning();
                    _jobsViewModel.ShowLongAlert(errorMessage);
                }
                catch (Exception)
                {
                    // Any exception from the lookups, the job load or navigation gives the
                    // printer-not-found alert.
                    _jobsViewModel.ShowLongAlert(Client.Mobile.Resources.StringResources.AlertPrinterNotFound);
                    StartScanning();
                }
            });
        }

        /// <summary>
        /// A null device gives not-found, and denied access gives a message naming the device. Jobs
        /// are reloaded only once access is confirmed, and an empty list gives no-jobs.
        /// </summary>
        private async System.Threading.Tasks.Task<(bool UserHasAccess, string ErrorMessage)> LoadJobs(UniqueDevice device)
        {
            if (device == null)
            {
                return (false, Client.Mobile.Resources.StringResources.AlertPrinterNotFound);
            }
            if (await _devicesViewModel.UserHasAccess(device.Id))
            {
                await _jobsViewModel.ReLoadItemsAsync($"printjob/device/{device.UniqueId}");
                if (!_jobsViewModel.Items.Any())
                {
                    return (false, Client.Mobile.Resources.StringResources.AlertNoJobsForPrinter);
                }
                return (true, "");
            }
            return (false, string.Format(Client.Mobile.Resources.StringResources.AlertAccessToPrinterDenied, device.Name));
        }
    }
}
