/*
 * The program's log, configured from the log4net section of the application's config file.
 */
using log4net;
using log4net.Config;

public static class Logger
{
    public static readonly ILog Log = Configure();

    private static ILog Configure()
    {
        XmlConfigurator.Configure();
        return LogManager.GetLogger("WorkDrive");
    }
}
