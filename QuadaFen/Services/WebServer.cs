/*
 * Serves embedded text resources over a local HTTP listener on a background thread. Start creates
 * one shared instance, and its constructor opens the listener at the configured prefix and
 * launches ListenProc. Stop signals the event, stops the listener and clears the instance. Each
 * request path, minus its leading slash, names a resource; the current theme mode is written into
 * its text, which is then sent as UTF-8 HTML, and any failure yields a 404 "Not Found".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using QuadaFen.Consts;

namespace QuadaFen.Services
{
    public class WebServer
    {
        private HttpListener httpServer;
        /// <summary>
        /// Set by Stop; the listen loop polls it without blocking before it waits for each request.
        /// </summary>
        private ManualResetEventSlim eventServerStopped;
        private static WebServer instance;
        public WebServer()
        {
            try
            {
                this.eventServerStopped = new ManualResetEventSlim(false);
                this.httpServer = new HttpListener();
                this.httpServer.Prefixes.Add(Config.LocalUrl);
                this.httpServer.Start();

                Thread listenThread = new Thread(new ThreadStart(ListenProc));
                listenThread.Start();
            }
            catch (System.Exception e)
            {
                QuadaFen.Util.Logger.o.Error(e);
            }
        }

        public static void Start() {
            Util.Logger.o.Info("WebServer Start");
            // A server is created only on the first call; later calls do nothing while an instance
            // exists.
            if (instance == null) {
                instance = new WebServer();
            }
        }

        public static void Stop() {
            Util.Logger.o.Info("WebServer Stop");
            instance.eventServerStopped.Set();
            // Stopping the listener makes a blocked GetContext throw, which ends ListenProc
            // through its break.
            instance.httpServer.Stop();
            instance.httpServer = null;
            instance = null;
        }

        private void ListenProc()
        {
            while (!this.eventServerStopped.Wait(0))
            {
                HttpListenerContext httpContext;
                try
                {
                    httpContext = this.httpServer.GetContext();
                }
                catch (System.Exception)
                {
                    // GetContext throws once the listener is stopped, so this is the loop's normal
                    // exit.
                    break;
                }
                HttpListenerRequest httpRequest = httpContext.Request;
                HttpListenerResponse httpResponse = httpContext.Response;

                byte[] SendMsg;

                try
                {
                    // The enum's integer value, e.g. 2, turns "var themeparameter = 0" in the page
                    // into "var themeparameter = 2".
                    int themeparameter = (int)ThemeService.I.CurrentDisplayMode;
                    // Drops the leading slash, so "/index.html" becomes "index.html".
                    string url = httpRequest.Url.AbsolutePath.Remove(0, 1);
                    // 響應請求，回送目錄中的文件
                    Util.Logger.o.Info("WebServer ListenProc " + url);

                    string strContent = Util.Utility.ReadResource(url).
                        Replace("var themeparameter = 0", $"var themeparameter = {themeparameter}");
                    SendMsg = Encoding.UTF8.GetBytes(strContent);

                    httpResponse.ContentType = "text/html";
                    httpResponse.ContentEncoding = Encoding.UTF8;

                    httpResponse.ContentLength64 = SendMsg.Length;
                }
                catch (System.Exception)
                {
                    // Covers a missing resource or any other error while building the page; the
                    // body is still written below.
                    SendMsg = Encoding.UTF8.GetBytes("Not Found");

                    httpResponse.ContentLength64 = SendMsg.Length;
                    httpResponse.StatusCode = (Int32)HttpStatusCode.NotFound;
                }

                try
                {
                    // Disposing the stream ends the response for this request.
                    using (Stream output = httpResponse.OutputStream)
                    {
                        output.Write(SendMsg, 0, SendMsg.Length);
                        output.Close();
                    }
                }
                catch (System.Exception e)
                {
                    Util.Logger.o.Error(e);
                }

                SendMsg = null;
            }
        }
    }
}
