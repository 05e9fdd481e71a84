// Stands in for JiguangPush.JPush of the JiguangPush library: where the shared app finds the push
// service of the platform it runs on.
namespace JiguangPush
{
    public static class JPush
    {
        /// <summary>
        /// The platform's push service. The platform hands it in at start-up (on Android its
        /// JiguangAndroidService); it stays null until then.
        /// </summary>
        public static IJiguangServicePlatformPrototype Service { get; set; }
    }
}
