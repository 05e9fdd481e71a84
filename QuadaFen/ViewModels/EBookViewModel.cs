/*
 * Machine model and serial number entered by the user are copied into one shared PdfDownload
 * object, which Utility.EBookDownload fills in and returns. Download is then replaced with that
 * returned object. The share command opens the platform share sheet on the downloaded file's path.
 * The storage command instead shows a progress popup with the success text. In both commands, the
 * int Result is checked against eBookIndetify codes to choose a toast message, and a missing model
 * or serial number shows a hint toast with no download.
 */
using System.Threading.Tasks;
using QuadaFen.Api;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class EBookViewModel : BaseViewModel
    {
        public EBookViewModel()
        {
            Logger.o.Info("EBookViewModel()");
            // Download must exist before either command runs, because both handlers write
            // MachineModel and SerialNumber into it before calling EBookDownload.
            Download = new PdfDownload();
            // Each command wraps its async handler in an async lambda so the returned Task is
            // awaited inside the command.
            DownloadCommand = new Command(async () => await OnDownloadCommand());
            InternalStorageCommand = new Command(async () => await OnInternalStorageCommand());
        }

        // Type of machine
        private string machineModel;
        public string MachineModel
        {
            get => machineModel;
            set
            {
                SetProperty(ref machineModel, value);
            }
        }

        // Serial number of machine
        private string serialNumber;
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                SetProperty(ref serialNumber, value);
            }
        }

        // The pdf download state
        private PdfDownload download;
        public PdfDownload Download
        {
            get => download;
            set
            {
                SetProperty(ref download, value);
            }
        }

        // Button command to let a user download and share the pdf.
        public Command DownloadCommand { get; }

        // Button command to let an user download the pdf to the device.
        public Command InternalStorageCommand { get; }

        // Click the button to download the pdf and share it.
        public async Task OnDownloadCommand()
        {
            Logger.o.Info("OnDownloadCommand");
            // Both inputs must be non-empty; otherwise nothing is downloaded and only the
            // query-tips toast is shown.
            if (!string.IsNullOrEmpty(MachineModel) && !string.IsNullOrEmpty(SerialNumber))
            {
                Download.MachineModel = MachineModel;
                Download.SerialNumber = SerialNumber;
                // Download is reassigned to the object EBookDownload returns, and the setter
                // raises a property change so bindings see it; Result and Path below are read from
                // this returned object.
                Download = await Utility.EBookDownload(Download);
                // Result is an int, so each eBookIndetify member is cast to int before comparing.
                if (Download.Result == (int)eBookIndetify.eBookDownloadSuccess)
                {
                    try
                    {
                        // A success code with an empty Path is only logged, and no share sheet or
                        // toast appears.
                        if (!string.IsNullOrEmpty(Download.Path))
                        {
                            // On iOS tablets the share popover is anchored to a zero-size
                            // rectangle at (0, 20); on other devices Rectangle.Empty is passed.
                            await Share.RequestAsync(new ShareFileRequest
                            {
                                Title = AppResources.DownloadEBook,
                                File = new ShareFile(Download.Path),
                                PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
                            });
                        }
                        else
                        {
                            Logger.o.Info("OnDownloadCommand path is empty.");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Only the exception message is logged, and the user sees the share-failed
                        // toast.
                        Logger.o.Info("OnDownloadCommand" + ex.Message);
                        await PopupToast.Display(AppResources.EBookShareFileFailed, null);
                    }
                }
                else
                {
                    // Any Result other than the success code and these three failure codes falls
                    // through to the generic check-failed toast.
                    if (Download.Result == (int)eBookIndetify.NoEBookCheckingModelPDF)
                    {
                        await PopupToast.Display(AppResources.NoEBook, null);
                    }
                    else if (Download.Result == (int)eBookIndetify.EBookFileIsCreating)
                    {
                        await PopupToast.Display(AppResources.EBOOKFileIsCreating, null);
                    }
                    else if (Download.Result == (int)eBookIndetify.EBookDownloadFailed)
                    {
                        await PopupToast.Display(AppResources.EBookDownloadFailed, null);
                    }
                    else
                    {
                        await PopupToast.Display(AppResources.EBookCheckFailed, null);
                    }
                }
            }
            else
            {
                await PopupToast.Display(AppResources.MachineEBookQueryTips, null);
            }
        }

        // Click the button to download the pdf and show the result.
        public async Task OnInternalStorageCommand()
        {
            Logger.o.Info("OnInternalStorageCommand");
            // Same input check as the share command: a model and serial number are both required.
            if (!string.IsNullOrEmpty(MachineModel) && !string.IsNullOrEmpty(SerialNumber))
            {
                Download.MachineModel = MachineModel;
                Download.SerialNumber = SerialNumber;
                Download = await Utility.EBookDownload(Download);
                if (Download.Result == (int)eBookIndetify.eBookDownloadSuccess)
                {
                    try
                    {
                        // An open progress popup is closed before the success popup is displayed,
                        // so the two are not stacked.
                        await PopupProgress.Close();
                        await PopupProgress.DisplayAsync(AppResources.DownloadEBook, AppResources.Downloading, AppResources.EBookDownloadSuccess, false);
                    }
                    catch (System.Exception ex)
                    {
                        await PopupProgress.Close();
                        Logger.o.Info("OnDownloadCommand" + ex.Message);
                        await PopupToast.Display(AppResources.EBookShareFileFailed, null);
                    }
                }
                else
                {
                    // The progress popup is closed on the failure path too, before the matching
                    // toast is chosen.
                    await PopupProgress.Close();
                    if (Download.Result == (int)eBookIndetify.NoEBookCheckingModelPDF)
                    {
                        await PopupToast.Display(AppResources.NoEBook, null);
                    }
                    else if (Download.Result == (int)eBookIndetify.EBookFileIsCreating)
                    {
                        await PopupToast.Display(AppResources.EBOOKFileIsCreating, null);
                    }
                    else if (Download.Result == (int)eBookIndetify.EBookDownloadFailed)
                    {
                        await PopupToast.Display(AppResources.EBookDownloadFailed, null);
                    }
                    else
                    {
                        await PopupToast.Display(AppResources.EBookCheckFailed, null);
                    }
                }
            }
            else
            {
                await PopupToast.Display(AppResources.MachineEBookQueryTips, null);
            }
        }
    }
}
