// Stands in for JiguangPush.IJiguangServicePlatformPrototype of the JiguangPush library: the push
// service that each platform implements (JiguangAndroidService on Android). The methods that return
// an int start an asynchronous request and return its sequence number, which comes back with the
// result through IJiguangEvents.
using System.Threading.Tasks;

namespace JiguangPush
{
    public interface IJiguangServicePlatformPrototype
    {
        void StartService();

        int SetAlias(string alias);

        int DeleteAlias();

        int GetAlias();

        int SetTags(string[] tags);

        int AddTags(string[] tags);

        int DeleteTags(string[] tags);

        int CleanTags();

        int GetAllTags();

        string GetRegistrationID();

        bool SetBadge(int badgeNumber);

        void ClearAppIconBadge();

        void ClearAllNotifications();

        /// <summary>Whether the user lets the app show notifications.</summary>
        Task<bool> HasPermission();
    }
}
