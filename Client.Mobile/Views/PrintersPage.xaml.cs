/*
 * Sends one local file to a printer the user picks from a list. When the page appears it checks
 * the file path and size, then loads printers and tenants into the view model that also serves as
 * the XAML binding context. Tapping a printer asks for confirmation, creates a print job, uploads
 * the file to that job and shows an alert for the outcome. The host learns the page is done
 * through OnPageFinished, which fires after a validation error, a successful submission or a
 * cancel. Picking another tenant switches the active tenant and reloads the printers, and a flag
 * stops the picker event from reacting when the page sets the selection itself.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Client.Mobile.Abstractions;
using Client.Mobile.Authentication;
using Client.Mobile.Models;
using Client.Mobile.Resources;
using Client.Mobile.ViewModels;
using Talmevio.Contracts;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

namespace Client.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintersPage : ContentPage
    {
        private readonly IPrintersViewModel _printersViewModel;
        private readonly Client.Mobile.ViewModels.IReleaseJobsViewModel _releaseJobsViewModel;
        private readonly Client.Mobile.ViewModels.IDocumentsViewModel _documentsViewModel;
        /// <summary>
        /// True only while FetchAvailablePrinters assigns the tenant picker's selection, so
        /// ActiveTenant_OnSelectedIndexChanged ignores that change instead of switching tenant and
        /// fetching again.
        /// </summary>
        private volatile bool _settingActiveTenant;
        private readonly IActiveTenantAccessor _activeTenantAccessor;
        /// <summary>
        /// Non-null while a submission is running; taps on any printer during that time only put
        /// the list selection back on this one.
        /// </summary>
        private UniquePrinter _selectedPrinter;
        /// <summary>
        /// 20971520 bytes is 20 * 1024 * 1024, so 20 MiB; a file of exactly this size is accepted
        /// and one byte more is rejected.
        /// </summary>
        private const int MAX_FILE_SIZE = 20971520;

        public Action OnPageFinished { get; set; }

        public PrintersPage(IPrintersViewModel printersViewModel,
            Client.Mobile.ViewModels.IReleaseJobsViewModel releaseJobsViewModel,
            Client.Mobile.ViewModels.IDocumentsViewModel documentsViewModel,
            IActiveTenantAccessor activeTenantAccessor)
        {
            // Later code casts BindingContext to the concrete PrintersViewModel to reach members
            // the interface does not declare; with another implementation those calls are skipped
            // by the null-conditional operator or the type check.
            BindingContext = _printersViewModel = printersViewModel;
            _releaseJobsViewModel = releaseJobsViewModel;
            _documentsViewModel = documentsViewModel;
            _activeTenantAccessor = activeTenantAccessor;
            InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before the page appears, because OnAppearing validates it and
        /// OnPrinterTapped opens it for upload.
        /// </summary>
        public string FilePath
        {
            set { _printersViewModel.FilePath = value; }
            get { return _printersViewModel.FilePath; }
        }

        public string JobName
        {
            get { return _printersViewModel.JobName; }
            set { _printersViewModel.JobName = value; }
        }

        /// <summary>
        /// Only passed through to CreatePrintJobAsync when the job is created.
        /// </summary>
        public string MimeType { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The blank check has to run before IsFileTooLarge, since FileInfo throws on an empty
            // path.
            if (string.IsNullOrWhiteSpace(FilePath))
            {
                await ShowInvalidDocumentError();
            }
            else if (IsFileTooLarge())
            {
                await ShowFileTooLargeError();
            }
            else
            {
                await FetchAvailablePrinters();
            }
        }

        private async Task FetchAvailablePrinters()
        {
            try
            {
                await _printersViewModel.ReLoadItemsAsync("printer/filter/currentuser/accessgroups");
                // The flag is cleared in the finally block, so it cannot stay set if ReLoadTenants
                // or the assignment throws.
                _settingActiveTenant = true;
                ActiveTenant.SelectedItem = _printersViewModel.ReLoadTenants();
            }
            finally
            {
                _settingActiveTenant = false;
            }
        }

        private async Task ShowFileTooLargeError()
        {
            await UserDialogs.Instance.AlertAsync(new AlertConfig
            {
                Title = StringResources.AlertFileTooLargeTitle,
                Message = StringResources.AlertFileTooLargeMessage,
                OkText = StringResources.AlertOkButton
            });
            // Invoked without a null check, so OnPageFinished must be assigned before this alert
            // is dismissed.
            OnPageFinished.Invoke();
        }

        private async Task ShowInvalidDocumentError()
        {
            await UserDialogs.Instance.AlertAsync(new AlertConfig
            {
                Title = StringResources.AlertInvalidDocumentTitle,
                Message = StringResources.AlertInvalidDocumentMessage,
                OkText = StringResources.AlertOkButton
            });
            OnPageFinished.Invoke();
        }

        private bool IsFileTooLarge()
        {
            var fileInfo = new FileInfo(FilePath);
            // FileInfo.Length throws if the file does not exist, and that exception reaches the
            // async void OnAppearing.
            return fileInfo.Length > MAX_FILE_SIZE;
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs eventArgs)
        {
            // The error is logged and rethrown, so it still reaches the event handler's caller.
            try
            {
                (BindingContext as PrintersViewModel)?.UpdateSearchFilter(eventArgs.NewTextValue);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        private void OnSearchButtonClicked(object sender, EventArgs eventArgs)
        {
            // Toggles the search bar and nudges the title layout: hidden gives padding 7,0,7,0 and
            // height 50, shown gives 7,1,7,1 and height 51.
            if (PrinterSearch.IsVisible)
            {
                if (BindingContext is PrintersViewModel viewModel)
                {
                    viewModel.DocumentTitlePadding = new Thickness(7, 0, 7, 0);
                    viewModel.DocumentTitleHeightRequest = 50;
                }

                PrinterSearch.IsVisible = false;

                // hide keyboard
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            else
            {
                if (BindingContext is PrintersViewModel viewModel)
                {
                    viewModel.DocumentTitlePadding = new Thickness(7, 1, 7, 1);
                    viewModel.DocumentTitleHeightRequest = 51;
                }

                PrinterSearch.IsVisible = true;
                // Focus is queued on the main thread so it runs after the visibility change has
                // been applied.
                Device.BeginInvokeOnMainThread(() => { PrinterSearch.Focus(); });
            }
        }

        private async void OnPrinterTapped(object sender, ItemTappedEventArgs eventArgs)
        {
            if (!(eventArgs.Item is UniquePrinter printer))
                return;

            // Blocks a second submission while one is running; the earlier printer stays selected.
            if (_selectedPrinter != null)
            {
                PrintersListView.SelectedItem = _selectedPrinter;
                return;
            }

            var didConfirm = await DidUserConfirmPrinterSelection(printer);
            if (!didConfirm)
            {
                // Declining clears the highlight so the same printer can be tapped again.
                PrintersListView.SelectedItem = null;
                return;
            }

            var message = new AlertConfig();
            var success = false;
            try
            {
                // keep track of what printer is being job is being submitted to
                _selectedPrinter = printer;
                // Reset in the finally block whatever the outcome.
                printer.Selected = true;

                // Create Job
                var job = await _releaseJobsViewModel.CreatePrintJobAsync<PrintDocumentResponse>(printer.UniqueId,
                    JobName,
                    MimeType);
     
                // Submit document to Release Microservice
                using (var stream = File.OpenRead(FilePath))
                {
                    // The using block closes the file once the upload finishes or throws.
                    await _documentsViewModel.UploadDocumentAsync(job, stream);
                }

                // Set only after the upload completes, so the page closes in the finally block
                // only when the document was actually sent.
                success = true;
                (_printersViewModel as PrintersViewModel)?.UpdateRecentlyUsedPrinters(printer);

                message = printer.Type.Equals(PrinterType.Direct)
                    ? GetDirectJobSubmissionSuccessMessage(printer.Name, _printersViewModel.JobName)
                    : GetPullPrintJobSubmissionSuccessMessage(printer.Name, _printersViewModel.JobName);
            }
            catch (HttpClientException httpEx)
            {
                // 401 shows the authentication alert, 403 shows the service-unavailable alert, and
                // any other status shows its name and code via GetJobSubmissionFailedMessage.
                switch (httpEx.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        message = GetAuthenticationIssueMessage();
                        break;
                    case HttpStatusCode.Forbidden:
                        message = GetServerDownMessage();
                        break;
                    default:
                        message = GetJobSubmissionFailedMessage(httpEx.StatusCode);
                        break;
                }
            }
            catch (Exception)
            {
                // Failures that carry no HTTP status reuse the failure text, but the status-code
                // title is replaced by a generic failed title.
                message = GetJobSubmissionFailedMessage(HttpStatusCode.BadRequest);
                message.Title = StringResources.AlertFailedTitle;
            }
            finally
            {
                // The alert is awaited before the state is cleared, so further taps stay blocked
                // until the user dismisses it; after a failure the page stays open so another
                // printer can be tried.
                await UserDialogs.Instance.AlertAsync(message);
                _selectedPrinter = null;
                PrintersListView.SelectedItem = null;
                printer.Selected = false;
                if (success)
                {
                    OnPageFinished.Invoke();
                }
            }
        }

        private async Task<bool> DidUserConfirmPrinterSelection(UniquePrinter printer)
        {
            // DisplayAlert returns true for the accept button (yes) and false for the cancel
            // button (no).
            return await DisplayAlert(StringResources.AlertConfirmTitle,
                string.Format(StringResources.AlertConfirmPrinterMessage, printer.Name),
                StringResources.AlertYesButton, StringResources.AlertNoButton);
        }

        private AlertConfig GetPullPrintJobSubmissionSuccessMessage(string printerName, string jobName)
        {
            // success
            return new AlertConfig
            {
                Title = StringResources.AlertSuccessTitle,
                Message = string.Format(StringResources.AlertPullPrintSubmissionSuccessMessage, jobName,
                    printerName),
                OkText = StringResources.AlertOkButton
            };
        }

        private AlertConfig GetDirectJobSubmissionSuccessMessage(string printerName, string jobName)
        {
            // success
            return new AlertConfig
            {
                Title = StringResources.AlertSuccessTitle,
                Message = string.Format(StringResources.AlertDirectPrintSubmissionSuccessMessage, jobName,
                    printerName),
                OkText = StringResources.AlertOkButton
            };
        }

        /// <summary>
        /// The title shows both the enum name and its number, so NotFound becomes "NotFound - 404".
        /// </summary>
        private AlertConfig GetJobSubmissionFailedMessage(HttpStatusCode statusCode)
        {
            return new AlertConfig
            {
                Title = $"{statusCode} - {(int) statusCode}",
                Message = StringResources.AlertJobSubmissionFailedMessage,
                OkText = StringResources.AlertOkButton
            };
        }

        private AlertConfig GetAuthenticationIssueMessage()
        {
            return new AlertConfig
            {
                Title = StringResources.AlertAuthenticationIssueTitle,
                Message = StringResources.AlertAuthenticationIssueMessage,
                OkText = StringResources.AlertOkButton
            };
        }

        private static AlertConfig GetServerDownMessage()
        {
            return new AlertConfig
            {
                Title = StringResources.AlertPrintingServiceUnavailableTitle,
                Message = StringResources.AlertPrintingServiceUnavailableMessage,
                OkText = StringResources.AlertOkButton
            };
        }

        private void OnCancelClicked(object sender, EventArgs eventArgs)
        {
            // Unlike the alert paths, this call tolerates an unassigned callback.
            OnPageFinished?.Invoke();
        }

        private async void ActiveTenant_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores selection changes made by FetchAvailablePrinters itself.
            if (_settingActiveTenant)
                return;

            if (!(ActiveTenant.SelectedItem is TalmevioUserTenant tenant))
                return;

            // The tenant is switched before printers are reloaded, so the reload returns the new
            // tenant's printers.
            _activeTenantAccessor.ChangeCurrentTenant(tenant.TenantId);

            await FetchAvailablePrinters();
        }

        public void Cancel()
        {
            // Lets the host close the page the same way the cancel button does.
            OnPageFinished?.Invoke();
        }
    }
}
