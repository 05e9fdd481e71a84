/*
 * Stores the user's PIN under the key "PIN" in SecureStorage, falling back to Preferences whenever
 * a SecureStorage call throws. Each method applies this try-then-fallback to its own call.
 */
using System;
using System.Threading.Tasks;
using QuadaFen.Util;
using Xamarin.Essentials;

namespace QuadaFen.Services
{
    public static class PINService
    {
        public static async Task SetPIN(string pin)
        {
            Logger.o.Info("PINService.SetPIN");
            try
            {
                await SecureStorage.SetAsync("PIN", pin);
            }
            catch (Exception)
            {
                Preferences.Set("PIN", pin);
            }
        }

        public static async Task<string> GetPIN()
        {
            Logger.o.Info("PINService.GetPIN");
            try
            {
                return await SecureStorage.GetAsync("PIN");
            }
            catch (Exception)
            {
                return Preferences.Get("PIN", null);
            }

        }

        /// <summary>
        /// Clears the PIN by writing an empty string rather than removing the key; HasPIN treats
        /// that the same as no PIN.
        /// </summary>
        public static async Task ResetPIN()
        {
            Logger.o.Info("PINService.ResetPIN");
            try
            {
                await SecureStorage.SetAsync("PIN", "");
            }
            catch (Exception)
            {
                Preferences.Set("PIN", "");
            }
        }

        public static async Task<bool> HasPIN()
        {
            Logger.o.Info("PINService.HasPIN");
            String pin;
            try
            {
                pin = await SecureStorage.GetAsync("PIN");
            }
            catch (Exception)
            {
                pin = Preferences.Get("PIN", null);
            }
            // null (never set) and "" (reset) both count as no PIN.
            return !string.IsNullOrEmpty(pin);
        }
    }
}
