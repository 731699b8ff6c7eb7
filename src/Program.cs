/*
 * Picks a run mode from the command-line arguments. With -debug it builds a WindowsService and
 * drives its OnStart and OnStop through StartConsole and StopConsole around a blocking console
 * read. Otherwise, -s installs, uninstalls, starts or stops the service named
 * ZALDETIXLyncFEService, and -help prints usage. With none of these, the service is handed to the
 * Service Control Manager, but only when the process is not interactive. The debug check comes
 * first, so -debug wins over any -s value.
 */
namespace ZALDETIX.LyncFEService
{
    using System;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.Reflection;
    using System.ServiceProcess;
    using Common;
    using Service;

    /// <summary>
    /// Represents the entry point class for this service.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Represents the source of error and trace.
        /// </summary>
        private const string Source = "ZALDETIX.LyncFEService.Program";

        /// <summary>
        /// The main method or entry point for this windows service.
        /// </summary>
        /// <param name="args">String arguments passing to this application.</param>
        public static void Main(string[] args)
        {
            // http://www.codeproject.com/Articles/31287/C-Arguments-Parser-Class
            var parser = new ArgumentParser(args);

            // http://msbuildtasks.tigris.org/
            var versionNumber = AssemblyInfo.SemanticVersionAndRevisionNumber;

            // http://www.eggheadcafe.com/articles/20020625.asp
            // sc create WindowsService start= auto binPath= "C:\WindowsService.exe"
            // http://social.msdn.microsoft.com/Forums/vstudio/en-US/9b8527c6-c1f7-4963-a268-b9c77d0fbe3b/cannot-start-windows-service-error-1053-the-service-did-not-respond-to-the-start-or-control?forum=vsclientsetup
            if (parser.GetBoolean("debug"))
            {
                // In debugging mode, run as console application.
                var windowsService = new WindowsService();

                try
                {
                    Console.Title = AssemblyInfo.Title + " " + versionNumber;
                    Console.WriteLine("{0}", AssemblyInfo.Copyright);
                    Console.WriteLine("{0} {1}\n", AssemblyInfo.Title, versionNumber);
                    Console.WriteLine("Running as a console application.");
                    Console.WriteLine("Start the service with 'help' argument, to see help information about this service.");
                    Console.WriteLine("Press Enter to stop.\n");

                    // StartConsole just calls OnStart, which catches and logs failures in most of
                    // its own steps, so this catch mostly sees errors from the console setup
                    // above.
                    windowsService.StartConsole(args);
                }
                catch (Exception exception)
                {
                    // Resolving works here because the WindowsService constructor, which runs
                    // before the try, registers FileLogging with the container.
                    var fileLogging = Container.Factory.Resolve<FileLogging>();
                    fileLogging.ToTrace(TraceLevel.Verbose, Source, "Running as a console application failed.", exception);
                }
                finally
                {
                    // Being in finally, the stop path runs even when startup threw. Console.Read
                    // blocks until input arrives, then StopConsole calls OnStop, which cancels the
                    // request-wait loop, stops the consumer and disposes the server agent.
                    Console.Read();
                    windowsService.StopConsole();
                }
            }
            else
            {
                // InstallHelper runs this assembly's RunInstaller installers, which register the
                // service as ZALDETIXLyncFEService under LocalSystem with automatic start; the /u
                // form below reverses that.
                if (parser.GetString("s") == "install")
                {
                    // Install as a Windows service.
                    ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
                    return;
                }

                if (parser.GetString("s") == "uninstall")
                {
                    // Uninstall the Windows service.
                    ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
                    return;
                }

                if (parser.GetString("s") == "start")
                {
                    // Start the Windows service.
                    var controller = new ServiceController("ZALDETIXLyncFEService");
                    // Start acts only from the Stopped state; in any other state control skips the
                    // return and Main ends silently.
                    if (controller.Status == ServiceControllerStatus.Stopped)
                    {
                        controller.Start();
                        return;
                    }
                }
                else if (parser.GetString("s") == "stop")
                {
                    // Stop the Windows service.
                    var controller = new ServiceController("ZALDETIXLyncFEService");
                    // When CanStop is false, for example because the service is not running,
                    // nothing is done.
                    if (controller.CanStop)
                    {
                        controller.Stop();
                        return;
                    }
                }
                else
                {
                    // Help is checked only when -s is absent or not one of the four known values.
                    if (parser.GetBoolean("help"))
                    {
                        // Command line help.
                        Console.WriteLine("ZALDETIXLyncFEService [-debug] [-help] [-s install | uninstall | start | stop]");
                        Console.WriteLine(string.Empty);
                        Console.WriteLine("-debug       Run the service as an application in debugging mode.");
                        Console.WriteLine("-help        Provides help information about this service.");
                        Console.WriteLine("-s install   Install as a Windows service.");
                        Console.WriteLine("-s uninstall Uninstall the Windows service.");
                        Console.WriteLine("-s start     Start the Windows service.");
                        Console.WriteLine("-s stop      Stop the Windows service.");
                        Console.Read();
                        return;
                    }
                    else
                    {
                        // In Windows service mode (NOT in debugging mode).
                        if (!Environment.UserInteractive)
                        {
                            // Reached only when the Service Control Manager launched the process;
                            // run by hand with no known flag, Main simply exits. ServiceBase.Run
                            // blocks while the manager calls OnStart and OnStop.
                            var windowsService = new WindowsService();
                            ServiceBase.Run(new ServiceBase[] { windowsService });
                        }
                    }
                }
            }
        }
    }
}
