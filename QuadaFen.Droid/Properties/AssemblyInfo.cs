using System.Reflection;

// VersionService reports this version, and Utility.CheckUpdate compares its four parts with the
// server's; it matches android:versionName in AndroidManifest.xml.
[assembly: AssemblyVersion("4.0.0.0")]
