/*
 * Wraps one lazily created NLog logger and adds helpers that pack the app's log files into a zip,
 * then share, upload or e-mail that zip, and that switch the log level. The log folder is chosen
 * per platform (a Library folder beside LocalApplicationData on iOS, LocalApplicationData itself
 * on Android), and the log files sit in its "logs" subfolder. CreateZipFile builds the archive
 * through QuickZip and returns its path, or an empty string, for ShareLog, UploadStorage or
 * SendEmail to use. ChangeLogLevel edits the rules of the shared LogFactory and empties the logs
 * subfolder when logging is turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Threading.Tasks;
using QuadaFen.Resources;
using QuadaFen.Views;
using Xamarin.Essentials;
using static System.Environment;
using NLog;
using Xamarin.Forms;

namespace QuadaFen.Util
{
    public class Logger
    {
        /// <summary>
        /// Shared instance, created on first use by either o or Factory; both getters create it the
        /// same way.
        /// </summary>
        private static Logger _instance;
        private readonly ILogger _logger;

       
        private Logger()
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        public static ILogger o
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Logger();
                }

                return _instance._logger;
            }
        }

        /// <summary>
        /// The LogFactory that owns the logger; IsLogEnabled and ChangeLogLevel read and change the
        /// configuration through it.
        /// </summary>
        public static LogFactory Factory
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Logger();
                }

                return _instance._logger.Factory;
            }
        }

     

        /// <summary>
        /// Returns the path of a new zip of the logs subfolder. It returns an empty string when
        /// logging is disabled, the subfolder is missing or empty, or zipping fails, and it throws
        /// on any platform other than iOS and Android.
        /// </summary>
        public static async Task<string> CreateZipFile()
        {
            string zipFilename = string.Empty;

            // While logging is suspended no zip is made; a toast tells the user and the empty
            // string is returned.
            if (LogManager.IsLoggingEnabled())
            {
                string logFolderPath;

                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    logFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "..", "Library");
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    logFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                else
                {
                    throw new Exception("Could not show log: Platform undefined.");
                }

                // Earlier zips are deleted first, so only the newest archive stays in the folder;
                // a failure here is only written to the console and zipping goes on.
                try
                {
                    //remove any temp file before
                    string[] oldzipFiles =
                        Directory.GetFiles(logFolderPath, "*.zip");
                    foreach (string zipfile in oldzipFiles)
                    {
                        File.Delete(zipfile);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error deleting old zip files: " + e.Message);
                }


                string targetFolder = System.IO.Path.Combine(logFolderPath, "logs");

                if (Directory.Exists(targetFolder))
                {
                    // The zip goes in the parent folder, not inside logs, so the archive never
                    // contains itself; its name is the local time in yyyyMMdd-HHmmss form.
                    zipFilename = logFolderPath + "/" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip";

                    if (Directory.GetFiles(targetFolder, "*.*").Length > 0)
                    {
                      
                        bool result = QuickZip(targetFolder, zipFilename);
                        if (!result)
                        {

                            zipFilename = string.Empty;
                        }


                    }
                    else
                    {

                        zipFilename = string.Empty;
                    }

                }
                else
                {

                    zipFilename = string.Empty;

                }


            }
            else
            {

                await PopupToast.Display("Log is not enabled.");
            }

            return zipFilename;
        }


        /// <summary>
        /// Returns true only if the archive exists after creation; a missing source folder or any
        /// exception gives false. An existing destination file is deleted first because
        /// CreateFromDirectory does not overwrite.
        /// </summary>
        public static bool QuickZip(string directoryToZip, string destinationZipFullPath)
        {
            try
            {
                if (System.IO.File.Exists(destinationZipFullPath))
                {
                    System.IO.File.Delete(destinationZipFullPath);
                }

                if (!System.IO.Directory.Exists(directoryToZip))
                {                    
                    return false;
                }

                // Passing true keeps the source folder name, so the entries sit under logs/ inside
                // the zip.
                ZipFile.CreateFromDirectory(directoryToZip, destinationZipFullPath, CompressionLevel.Optimal, true);

                bool exists = System.IO.File.Exists(destinationZipFullPath);               
                return exists;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the system share sheet for the file; any exception is swallowed, so the caller
        /// gets no sign of failure.
        /// </summary>
        public static async Task ShareLog(string inFilePath)
        {
            try
            {
                ShareFileRequest r = new ShareFileRequest();
                r.Title = "Log";
                r.File = new ShareFile(inFilePath);

                await Share.RequestAsync(r);

            }
            catch (Exception e)
            {

            }

        }


        /// <summary>
        /// PUTs the file to a fixed storage URL named after the last '/' segment of the path and
        /// returns a message with that name. Nothing is caught here: a missing file makes OpenRead
        /// throw and a non-success status makes EnsureSuccessStatusCode throw.
        /// </summary>
        public static async Task<string> UploadStorage(string inFilePath)
        {
            string filename = inFilePath.Split('/').Last();
            var url = @"https://logstorage.example/app/log/" + filename + "?sv=2019-12-12&st=2021-02-28T16%3A00%3A00Z&se=2021-12-31T16%3A00%3A00Z&sr=c&sp=racwdxlt&sig=SAS_SIGNATURE_PLACEHOLDER";
            
            using (HttpClient client = new HttpClient())
            {
                using (StreamContent content = new StreamContent(System.IO.File.OpenRead(inFilePath)))
                {
                    using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Put, url))
                    {

                        // Any existing Content-Type is removed before application/zip is added, so
                        // the header carries only that value.
                        content.Headers.Remove("Content-Type");
                        content.Headers.Add("Content-Type", "application/zip");
                        req.Headers.Add("x-ms-blob-type", "BlockBlob");
                        req.Headers.Add("x-ms-blob-content-type", "application/zip");
                        req.Headers.Add("x-ms-meta-m1", "v1");
                        req.Headers.Add("x-ms-meta-m2", "v2");
                        req.Content = content;

                        using (HttpResponseMessage resp = await client.SendAsync(req))
                        {
                            resp.EnsureSuccessStatusCode();
                            String respBodyValue = await resp.Content.ReadAsStringAsync();

                            return "Uploaded file " + filename;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the device mail composer with the file attached and its path as the body. Only
        /// FeatureNotSupportedException is turned into a message; any other exception propagates.
        /// </summary>
        public static async Task<string> SendEmail(string filepath)
        {
            string filename = filepath.Split('/').Last();

            try
            {

                var message = new EmailMessage
                {
                    Subject = "VALNOTRA e-Service " + filename,
                    Body = filepath,
                    Attachments = { new EmailAttachment(filepath) }
                };
                await Email.ComposeAsync(message);

                return "Sent e-mail with " + filename;
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                return "Email feature is not supported on this device.";
            }

        }

        public static bool IsLogEnabled
        {
            get { return Factory.IsLoggingEnabled(); }
        }

        /// <summary>
        /// Off suspends logging and deletes the log files. Any other level resumes logging if it is
        /// suspended, then in each rule keeps the chosen level and all levels above it. For Warn,
        /// Trace through Warn are disabled and then Warn through Fatal are enabled again, which
        /// leaves Trace, Debug and Info off.
        /// </summary>
        public static void ChangeLogLevel(NLog.LogLevel level)
        {
            LogFactory factory = Factory;

            if (level == NLog.LogLevel.Off)
            {
                factory.SuspendLogging();
                ClearLogFolder();
               
            }
            else
            {
                if (!factory.IsLoggingEnabled())
                {
                    factory.ResumeLogging();
                }

                int maxOrdinal = NLog.LogLevel.AllLoggingLevels.Max(p => p.Ordinal);
                int minOrdinal = NLog.LogLevel.AllLoggingLevels.Min(p => p.Ordinal);

                foreach (NLog.Config.LoggingRule rule in factory.Configuration.LoggingRules)
                {
                    // The disable range includes the chosen level itself, so the enable call has
                    // to come second to turn that level back on.
                    rule.DisableLoggingForLevels(NLog.LogLevel.FromOrdinal(minOrdinal), level);
                    rule.EnableLoggingForLevels(level, NLog.LogLevel.FromOrdinal(maxOrdinal));
                }
            }

            // Applies the changed rules to loggers that already exist.
            factory.ReconfigExistingLoggers();
        }


        private static void ClearLogFolder()
        {
            string logFolderPath;

            if (Device.RuntimePlatform == Device.iOS)
            {
                logFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "..", "Library");
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                logFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            else
            {
                throw new Exception("Could not show log: Platform undefined.");
            }

            string targetFolder = System.IO.Path.Combine(logFolderPath, "logs");

            if (Directory.Exists(targetFolder))
            {
                // EnumerateFiles yields full paths, so Combine returns each path unchanged; a file
                // that cannot be deleted is skipped silently.
                var oldLogs = Directory.EnumerateFiles(targetFolder);

                foreach (var oldLog in oldLogs)
                {
                    try
                    {
                        File.Delete(System.IO.Path.Combine(targetFolder, oldLog));
                    }
                    catch (Exception) { }
                }
            }
        }
    }
}
