/*
 * Loads NLog settings from the given XML file, then renders the file name of the target named
 * "logfile", stamped with the current local time.
 */
using System;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace QuadaFen.Util
{
    public class LogService : ILogService
    {
        public void Initialize(string configFile)
        {
            LogManager.Configuration = new XmlLoggingConfiguration(configFile);
            FileTarget target = (FileTarget)NLog.LogManager.Configuration.FindTargetByName("logfile");
            LogEventInfo info = new LogEventInfo() { TimeStamp = DateTime.Now };
            target.FileName.Render(info);
        }
    }
}
