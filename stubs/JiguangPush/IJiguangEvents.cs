// Stands in for JiguangPush.IJiguangEvents of the JiguangPush library: the callbacks through which a
// platform's push service reports to the shared app (implemented there by JiguangEventsHandler).
using System.Collections.Generic;

namespace JiguangPush
{
    public interface IJiguangEvents
    {
        /// <summary>Result of an alias request; sequence is the number the request returned.</summary>
        void OnAliasResult(int resCode, string alias, int sequence);

        /// <summary>Result of a tag request; sequence is the number the request returned.</summary>
        void OnTagResult(int resCode, string[] tags, int sequence);

        /// <summary>The user opened a notification.</summary>
        void OnMessageOpened(string title, string body, int badgeNumber, Dictionary<string, string> extras);

        /// <summary>A custom (in-app) message arrived.</summary>
        void OnReceivedMessage(string title, string body, int badgeNumber, Dictionary<string, string> extras);

        void OnRegister(string registrationId);
    }
}
