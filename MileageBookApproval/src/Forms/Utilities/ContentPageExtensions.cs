/*
 * Extension methods that give a ContentPage its background and push or pop pages on its navigation
 * stack. Each navigation method runs the same loop: it awaits the navigation call, and on an
 * exception it counts the attempt, blocks the thread for SleepInterval milliseconds, and tries
 * again until it succeeds or reaches MaxAttempts. Exceptions are swallowed. The caller always gets
 * back the page the method was called on, whatever happened.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    public static class ContentPageExtensions
    {
        /// <summary>
        /// With a value of 1, one failed try sets attempt to 1 and the loop ends, so navigation is
        /// never retried.
        /// </summary>
        private const int MaxAttempts = 1;
        /// <summary>
        /// The pause in milliseconds after a failed try.
        /// </summary>
        private const int SleepInterval = 50;

        public static void SetMBBackground(this ContentPage page)
        {
            page.BackgroundColor = Color.White;
        }

        public static void SetMBBackgroundLogin(this ContentPage page)
        {
        }

        public static async Task<Page> NavigateTo(
            this ContentPage page, Page newPage)
        {
            bool succeeded = false;
            int attempt = 0;
            while (!succeeded && attempt < MaxAttempts)
            {
                try
                {
                    await page.Navigation.PushAsync(newPage);
                    succeeded = true;
                }
                catch (Exception)
                {
                    attempt++;
                    // Thread.Sleep blocks the calling thread, unlike an awaited delay.
                    System.Threading.Thread.Sleep(SleepInterval);
                    continue;
                }
            }
            // The same page is returned whether or not the push succeeded, so the result does not
            // show failure.
            return page;
        }

        public static async Task<Page> NavigateBack(this ContentPage page)
        {
            bool succeeded = false;
            int attempt = 0;
            while (!succeeded && attempt < MaxAttempts)
            {
                try
                {
                    await page.Navigation.PopAsync();
                    succeeded = true;
                }
                catch (Exception)
                {
                    attempt++;
                    System.Threading.Thread.Sleep(SleepInterval);
                    continue;
                }
            }
            return page;
        }

        public static async Task<Page> NavigateBackToRoot(this ContentPage page)
        {
            bool succeeded = false;
            int attempt = 0;
            while (!succeeded && attempt < MaxAttempts)
            {
                try
                {
                    await page.Navigation.PopToRootAsync();
                    succeeded = true;
                }
                catch (Exception)
                {
                    attempt++;
                    System.Threading.Thread.Sleep(SleepInterval);
                    continue;
                }
            }
            return page;
        }
    }
}
