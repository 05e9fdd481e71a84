/*
 * Lets callers wait until the PIN input page closes. WaitForPINClosed queues a waiter and awaits
 * it while that page is displayed, and ReleaseAllPopups completes every queued waiter at once. The
 * shared instance is created on first access.
 */
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuadaFen.Services
{
    public class PopupHolder
    {
        static PopupHolder instance;
        public static PopupHolder Instance
        {
            get
            {
                if (instance == null)
                    instance = new PopupHolder();
                return instance;
            }
        }

        readonly Queue<PopupWaiter> popupQueue = new Queue<PopupWaiter>();

        PopupHolder() { }

        public async Task WaitForPINClosed()
        {
            // Returns at once when the PIN page is not displayed. Otherwise the caller stays
            // suspended until ReleaseAllPopups runs.
            if (PINInputPage.IsPINInputPageDisplayed())
            {
                PopupWaiter popupWaiter = new PopupWaiter();
                popupQueue.Enqueue(popupWaiter);
                await popupWaiter.PopupClosedTask;
                Logger.o.Info("PopupHolder.IsPINInputPageDisplayed");
            }
        }

        public void ReleaseAllPopups()
        {
            Logger.o.Info("PopupHolder.ReleaseAllPopups");
            try
            {
                while (popupQueue.Count > 0)
                {
                    var popupWaiter = popupQueue.Dequeue();
                    // Completes the waiter's task with true, which resumes the caller awaiting it.
                    popupWaiter._taskCompletionSource.SetResult(true);
                }
            }
            catch (Exception)
            {
            }
        }

        class PopupWaiter
        {
            public Task<bool> PopupClosedTask => _taskCompletionSource.Task;
            public TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
        }
        
    }
}
