// Stand-in for the Acr.UserDialogs package, which no registry serves: only the members the phone
// app calls. The phone stand-in sets UserDialogs.Instance to its own IUserDialogs, which shows the
// alert on its screen and completes the task when the user answers it.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// The dialogs the platform shows.
    /// </summary>
    public interface IUserDialogs
    {
        /// <summary>
        /// Shows an alert with one button; the task completes when the user dismisses it.
        /// </summary>
        Task AlertAsync(AlertConfig config);
    }

    /// <summary>
    /// What an alert shows.
    /// </summary>
    public class AlertConfig
    {
        /// <summary>The alert's title.</summary>
        public string Title { get; set; }

        /// <summary>The alert's text.</summary>
        public string Message { get; set; }

        /// <summary>The text of the button that dismisses the alert.</summary>
        public string OkText { get; set; } = "Ok";
    }

    /// <summary>
    /// Access to the platform's dialogs.
    /// </summary>
    public static class UserDialogs
    {
        private static IUserDialogs _instance;

        /// <summary>
        /// The platform's dialogs, set by the platform at start; reading it before then throws.
        /// </summary>
        public static IUserDialogs Instance
        {
            get => _instance ?? throw new InvalidOperationException(
                "UserDialogs.Instance has not been set by the platform.");
            set => _instance = value;
        }
    }
}
