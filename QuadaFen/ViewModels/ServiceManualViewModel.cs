/*
 * Backs the service manual screen with two commands. Each one fetches the manual through
 * Utility.ServiceManualDownload, passes the current PdfDownload, stores the object returned and
 * acts on its Result code. Code 1 leads either to a share sheet for the downloaded file or to a
 * progress popup with the success text. Codes 20002 and 20004, and any other code, each show their
 * own toast. The platform flags and the signed-in user's token are read once, at construction.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;

using Xamarin.Forms;
using QuadaFen.Views;

using Xamarin.Essentials;
using System.Drawing;

namespace QuadaFen.ViewModels
{
    public class ServiceManualViewModel : BaseViewModel
    {
        bool canDownloadPdf;

        public bool CanDownloadPdf
        {
            get => canDownloadPdf;
            set => SetProperty(ref canDownloadPdf, value);

            
        }

        PdfDownload download;
        public PdfDownload Download
        {
            get => download;
            set => SetProperty(ref download, value);
        }
        /// <summary>
        /// Nullable, but the constructor sets it from Device.RuntimePlatform, and IsAndroid the
        /// same way.
        /// </summary>
        bool? isIOS;
        public bool? IsIOS
        {
            get => isIOS;
            set => SetProperty(ref isIOS, value);
        }

        bool? isAndroid;
        public bool? IsAndroid
        {
            get => isAndroid;
            set => SetProperty(ref isAndroid, value);
        }

        String contentID;
        public String ContentID
        {
            get => contentID;
            set => SetProperty(ref contentID, value);
        }

        String language;
        public String Language
        {
            get => language;
            set => SetProperty(ref language, value);
        }

        String machineModel;
        public String MachineModel
        {
            get => machineModel;
            set => SetProperty(ref machineModel, value);

        }

        String serialNumber;
        public String SerialNumber
        {
            get => serialNumber;
            set => SetProperty(ref serialNumber, value);


        }

        public String authToken;
        public String AuthToken
        {
            get => authToken;
            set => SetProperty(ref authToken, value);


        }

        public Command DownloadCommand { get; }

        public Command InternalStorageCommand { get; }

        /// <summary>
        /// Download starts as a new PdfDownload so that the first command has an object to pass.
        /// AuthToken is read from the user profile only here, so later token changes are not picked
        /// up.
        /// </summary>
        public ServiceManualViewModel()
        {
            Logger.o.Info("ServiceManualViewModel()");
          
            Download = new PdfDownload();
            DownloadCommand = new Command(async () => await OnDownloadCommand());
            InternalStorageCommand = new Command(async () => await OnInternalStorageCommand());
          

            IsAndroid = Device.RuntimePlatform== "Android"
                ;
            IsIOS = Device.RuntimePlatform== "iOS";

            AuthToken = AuthService.I.UserProfile.Token;

        }

        public async Task OnDownloadCommand()
        {
            Logger.o.Info("OnDownloadCommand");
            // The returned object replaces Download, so the next call passes this result in.
            Download = await Utility.ServiceManualDownload(Download);

            // Only code 1 counts as success. 20002 maps to the no-manual toast, 20004 to the
            // download-failed toast, and any other code to the check-failed toast.
            if (Download.Result == 1)
            {

                try
                {
                    if (!String.IsNullOrEmpty(Download.Path))
                    {
                        var r = new ShareFileRequest();
                        r.Title = AppResources.DownloadServiceManual;
                        r.File = new ShareFile(Download.Path);

                       
                        // On iOS tablets the share sheet is given an anchor, a zero-size rectangle
                        // at x 0, y 20; on every other device it gets Empty.
                        r.PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet
                            ? new System.Drawing.Rectangle(0, 20, 0, 0)
                            : System.Drawing.Rectangle.Empty;

                        await Share.RequestAsync(r);
                    }
                    else
                        Logger.o.Info("OnDownloadCommand path is empty.");

                }
                catch (Exception ex)
                {

                    // A share failure is logged and reported by toast, not rethrown.
                    Logger.o.Info("OnDownloadCommand" + ex.Message);
                    await PopupToast.Display(AppResources.ServiceManualShareFileFailed);
                }
            } 
            else if(Download.Result == 20002)
            {
              
                await PopupToast.Display(AppResources.NoServiceManual);
            }
            else if (Download.Result == 20004)
            {

                await PopupToast.Display(AppResources.ServiceManualDownloadFailed);
            }
            else
            {

                await PopupToast.Display(AppResources.ServiceManualCheckFailed);
            }

        }

        /// <summary>
        /// Runs the same download as OnDownloadCommand but reports the outcome in popups instead of
        /// sharing the file. PopupProgress.Close is called on every path before the next popup or
        /// toast, so an open progress popup is dismissed first.
        /// </summary>
        public async Task OnInternalStorageCommand()
        {
            Logger.o.Info("OnInternalStorageCommand");
            Download = await Utility.ServiceManualDownload(Download);

            if (Download.Result == 1)
            {
                try
                {
                    await PopupProgress.Close();
                    await PopupProgress.DisplayAsync(AppResources.DownloadServiceManual, AppResources.Downloading, AppResources.ServiceManualDownloadSuccess, false);
             
                }
                catch (Exception e)
                {
                    await PopupProgress.Close();
                    Logger.o.Info("OnInternalStorageCommand" + e.Message);
                    await PopupToast.Display(AppResources.ServiceManualShareFileFailed);
                }

            }
            else
            {
                await PopupProgress.Close();

                if (Download.Result == 20002)
                {

                    await PopupToast.Display(AppResources.NoServiceManual);
                }
                else if (Download.Result == 20004)
                {

                    await PopupToast.Display(AppResources.ServiceManualDownloadFailed);
                }
                else
                {

                    await PopupToast.Display(AppResources.ServiceManualCheckFailed);
                }
            }
        }

    }

    /// <summary>
    /// Holds a manual's content ID and language.
    /// </summary>
    public class ServiceManual
    {
        public string contentID { get; set; }

        public string language { get; set; }
    }
}
