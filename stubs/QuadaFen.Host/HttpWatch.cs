// Part of the host: counts the HTTP requests in flight (from any HttpClient in the process, the
// app's included), so the host can wait for the app to settle after a command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace QuadaFen.Host
{
    public sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        const string RequestEvent = "System.Net.Http.Request";
        const string ResponseEvent = "System.Net.Http.Response";
        static int inFlight;
        static long lastChange;
        static IDisposable subscription;

        public static int InFlight => Volatile.Read(ref inFlight);

        /// <summary>Milliseconds since a request last started or ended (its continuation is posted just after).</summary>
        public static long MsSinceLastChange => Environment.TickCount64 - Volatile.Read(ref lastChange);

        public static void Start()
        {
            if (subscription == null)
                subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name == RequestEvent || name == ResponseEvent);
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == RequestEvent)
                Interlocked.Increment(ref inFlight);
            else if (e.Key == ResponseEvent)
                Interlocked.Decrement(ref inFlight);
            Volatile.Write(ref lastChange, Environment.TickCount64);
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
