/*
 * Counts down about a minute on a one-second Device timer, raising Ticked each second while time
 * remains and Completed once when it runs out.
 */
using System;
using System.Timers;
using QuadaFen.Util;
using Xamarin.Forms;

namespace QuadaFen.Services
{
    public class CountDown : BindableObject
    {

        public event Action Completed;
        public event Action Ticked;

        /// <summary>
        /// 倒数结束时间
        /// </summary>
        public DateTime EndDate;

        public int remainTime;

        public void Start()
        {
            Logger.o.Info("NotificationDataStore.Start");
            // The end time is fixed at start; calling Start again begins another timer.
            EndDate = DateTime.Now.AddSeconds(61);
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                remainTime = (EndDate - DateTime.Now).Seconds;
                var result = remainTime >= 0;
                if (result)
                {
                    this.Ticked?.Invoke();
                }
                else
                {
                    this.Completed?.Invoke();
                }
                // Returning false stops the timer after Completed.
                return result;
            });
        }
    }
}
