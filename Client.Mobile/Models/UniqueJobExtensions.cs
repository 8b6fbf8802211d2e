using System;

namespace Client.Mobile.Models
{
    public static class UniqueJobExtensions
    {
        /// <summary>
        /// Time left until the job expires, as "2h 05m" or "45m"; an expired job shows "0m".
        /// </summary>
        public static string TimeLeftTextFormattedForDisplay(this UniqueJob job)
        {
            var left = job.ExpirationTime.ToUniversalTime() - DateTime.UtcNow;
            if (left <= TimeSpan.Zero)
            {
                return "0m";
            }

            return left.TotalHours >= 1 ? $"{(int)left.TotalHours}h {left.Minutes:00}m" : $"{left.Minutes}m";
        }
    }
}
