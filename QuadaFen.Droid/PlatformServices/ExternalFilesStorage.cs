/*
 * Downloads a file with the app's token and reports where downloads go, with different behavior
 * before and from the Android version in Consts.Config.BuildVersionCodesQ. On older versions
 * WebClient writes straight to the given file path, and GetExternalFolder supplies the public
 * Downloads directory for building that path. On newer versions the whole file is fetched into
 * memory and written through a new MediaStore Downloads entry named fileName. On those versions
 * GetExternalFolder returns an empty string.
 */
using QuadaFen.Api;
using QuadaFen.PlatformServices;
using QuadaFen.Util;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.OS;
using Android.Content;
using Android.Provider;
using Android.App;
using Android.Net;
using Android.Database;

[assembly: Xamarin.Forms.Dependency(typeof(QuadaFen.Droid.PlatformServices.ExternalFilesStorage))]
namespace QuadaFen.Droid.PlatformServices
{
    public class ExternalFilesStorage : IExternalFilesStorage
    {
        public async Task<bool> DownloadFileAsync(System.Uri uri, string fileName, string path)
        {
            // The token is fetched outside the try blocks, so a failure here propagates to the
            // caller instead of returning false.
            var token = await ApiHelper.GetToken();
            if ((int)Build.VERSION.SdkInt < Consts.Config.BuildVersionCodesQ)
            {
                using (WebClient webClient = new WebClient())
                {
                    // Each request sends the token as a Bearer Authorization header.
                    webClient.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + token);
                    try
                    {
                        // fileName is not used on this branch, and path must be a full writable
                        // file path.
                        await webClient.DownloadFileTaskAsync(uri, path);
                    }
                    catch (Exception ex)
                    {
                        Logger.o.Error("Build.VERSION.SdkInt < BuildVersionCodes.Q Download Error:");
                        Logger.o.Error(ex);
                        return false;
                    }
                }
            }
            else
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + token);
                    try
                    {
                        // The full response is held in memory before anything is written.
                        byte[] bytes = await webClient.DownloadDataTaskAsync(uri);
                        ContentValues contentValues = new ContentValues();
                        contentValues.Put(MediaStore.IDownloadColumns.DisplayName, fileName);
                        // Every file is registered with the PDF MIME type, whatever its content.
                        contentValues.Put(MediaStore.IDownloadColumns.MimeType, "application/pdf");
                        var y = Application.Context.ContentResolver.Insert(MediaStore.Downloads.ExternalContentUri, contentValues);

                        // A null entry or stream is only logged and the method still returns true,
                        // because only thrown exceptions lead to false.
                        if (y != null)
                        {
                            Stream outputStream = Application.Context.ContentResolver.OpenOutputStream(y);
                            if (outputStream != null)
                            {
                                outputStream.Write(bytes, 0, bytes.Length);
                                outputStream.Flush();
                                outputStream.Close();
                            }
                            else
                            {
                                Logger.o.Error("Build.VERSION.SdkInt >= BuildVersionCodes.Q Download Error:");
                                Logger.o.Error("outputStream is null");
                            }
                        }
                        else
                        {
                            Logger.o.Error("Build.VERSION.SdkInt >= BuildVersionCodes.Q Download Error:");
                            Logger.o.Error("Uri is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.o.Error("Build.VERSION.SdkInt >= BuildVersionCodes.Q Download Error:");
                        Logger.o.Error(ex);
                        return false;
                    }
                }
            }
            return true;
        }

        public string GetExternalFolder(string type)
        {
            try
            {
                if ((int)Build.VERSION.SdkInt < Consts.Config.BuildVersionCodesQ)
                {
                    return Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                }
                else
                {
                    // From that version on, callers get an empty string, since downloads are
                    // written through MediaStore rather than to a path.
                    return "";
                }
            }
            catch(Exception ex)
            {
                // Any failure while resolving the directory also yields an empty string.
                Logger.o.Error("GetExternalFolder Error:");
                Logger.o.Error(ex);
                return "";
            }
        }
    }
}
