namespace ZALDETIX.LyncFEService.Service
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks;

    using Common;
    using Implementation;
    using Microsoft.Rtc.Sip;

    /// <summary>
    /// Represents a Windows service.
    /// </summary>
    internal class WindowsService : ServiceBase
    {
        /// <summary>
        /// The application manifest.
        /// </summary>
        private ApplicationManifest _applicationManifest;

        /// <summary>
        /// The Cancellation token.
        /// </summary>
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Token used to cancel threads, eg. waiting for request.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;

        /// <summary>
        /// The server agent.
        /// </summary>
        private ServerAgent _serverAgent;

        /// <summary>
        /// The container.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Gets the M.U.C consumer.
        /// </summary>
        public static ZALDETIXConsumer ZALDETIXConsumer { get; private set; }

        /// <summary>
        /// Gets all Sip-addresses that is registered with a Lync Endpoint
        /// </summary>
        public static List<string> SipAddresses { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsService"/> class.
        /// </summary>
        public WindowsService()
        {
            this.InitializeComponent();

            // Registration happens here so every later Resolve, including in RequestHandler and
            // Program's error path, finds the logger.
            Common.Container.Factory.Register<FileLogging>(() => new FileLogging());
            this._tokenSource = new CancellationTokenSource();
            this._cancellationToken = this._tokenSource.Token;

            // The list is static and shared; each pushed or fetched list replaces its contents
            // wholesale.
            SipAddresses = new List<string>();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            var fileLogging = Common.Container.Factory.Resolve<FileLogging>();
            fileLogging.Start();

            try
            {
                // http://social.msdn.microsoft.com/Forums/office/en-US/d0ce6149-7884-44b1-9dd7-f9082bc6458e/event-id-1002-on-startup
                // The server agent MUST wait for the RTCSRV process to start up. Now, you have to create a loop that attempts to create the ServerAgent until it succeeds.
                fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Waits for the RTCSRV process to startup. MaxRetry:" + 3, exception: null);
                // A failure here is logged but start-up goes on. The later ServerAgent
                // construction then fails and is logged, so the service stays running without
                // handling requests.
                ServerAgent.WaitForServerAvailable(3);
            }
            catch (Exception exception)
            {
                fileLogging.ToTrace(TraceLevel.Error, this.ToString(), "RTCSRV process failed.", exception);

                // The whole InnerException chain is logged, since the outer exception alone often
                // hides the cause.
                var inner = exception;
                while (inner.InnerException != null)
                {
                    inner = inner.InnerException;
                    fileLogging.ToTrace(TraceLevel.Error, this.ToString(), "RTCSRV process (Inner exception).", inner);
                }
            }

            try
            {
                fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Loading application manifest file.", exception: null);
                var assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
                var applicationManifestPath = Path.Combine(assemblyDirectory, "Script", "RequestFilter.am");
                if (!File.Exists(applicationManifestPath))
                {
                    fileLogging.ToTrace(TraceLevel.Error, this.ToString(), "The application manifest file was not found. FilePath:'" + applicationManifestPath + "'", exception: null);
                    // Returning here skips creating the server agent and the consumer; OnStop's
                    // null checks cover that case.
                    return;
                }

                // Creates the application manifest object from the application manifest XML file.
                this._applicationManifest = ApplicationManifest.CreateFromFile(applicationManifestPath);
                fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Application manifest loaded.", exception: null);
            }
            catch (Exception exception)
            {
                fileLogging.ToTrace(TraceLevel.Error, this.ToString(), "The application manifest failed to load.", exception);
            }

            try
            {
                // A manifest that failed to load stays null. Compiling is skipped, and the null
                // manifest is still passed to ServerAgent below.
                if (this._applicationManifest != null)
                {
                    fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Compiles the application manifest.", exception: null);

                    // Compiles the application manifest.
                    this._applicationManifest.Compile();
                    fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Application manifest URI: '" + this._applicationManifest.ApplicationUri + "'", exception: null);
                }
                else
                {
                    fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Application manifest is NULL.", exception: null);
                }
            }
            catch (CompilerErrorException compilerErrorException)
            {
                fileLogging.ToTrace(TraceLevel.Error, this.ToString(), "Compiling the application manifest failed.", compilerErrorException);
                foreach (var error in compilerErrorException.ErrorMessages)
                {
                    fileLogging.ToTrace(TraceLevel.Error, this.ToString(), string.Format(" - {0}", error), exception: null);
                }
            }
            catch (Exception exception)
            {
                fileLogging.ToTrace(TraceLevel.Error, this.ToString(), exception.Message, exception);
            }

            try
            {
                var handler = new RequestHandler();
                // The handler's OnRegisterReceived is bound to REGISTER traffic through the
                // compiled manifest's script.
                this._serverAgent = new ServerAgent(handler, this._applicationManifest);
                
                ZALDETIXConsumer = new ZALDETIXConsumer();
                ZALDETIXConsumer.Start(Properties.Settings.Default.ZaldetixServiceHost, 5310, true, 30);
                // Handlers are attached after Start, so a state change raised during Start itself
                // is not seen here.
                ZALDETIXConsumer.SessionStateChanged += OnSessionStateChanged;
                ZALDETIXConsumer.XLyncUnsolicitedSipAddressList += OnXLyncUnsolicitedSipAddressList;

                // Wait for a new request.
                Task.Factory.StartNew(
                    () =>
                    {
                        fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Wait for requests to arrive.", exception: null);
                        // Cancellation is checked only between events; a loop blocked in WaitOne
                        // exits after the next event arrives.
                        while (true)
                        {
                            // Stop waiting for new requests if waiting threads is cancelled.
                            if (this._cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            this._serverAgent.WaitHandle.WaitOne();
                            // Each event is processed on the thread pool so the wait loop can go
                            // straight back to waiting.
                            ThreadPool.QueueUserWorkItem(this._serverAgent.ProcessEvent);
                        }
                    },
                    this._cancellationToken,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Current);
            }
            catch (NullReferenceException exception)
            {
                fileLogging.ToTrace(TraceLevel.Error, this.ToString(), "NullReferenceException", exception);
            }
            catch (UnauthorizedException exception)
            {
                fileLogging.ToTrace(TraceLevel.Error, this.ToString(), "UnauthorizedException", exception);
            }
            catch (ServerNotFoundException exception)
            {
                fileLogging.ToTrace(TraceLevel.Error, this.ToString(), "ServerNotFoundException", exception);
            }
            catch (Exception exception)
            {
                fileLogging.ToTrace(TraceLevel.Error, this.ToString(), exception.Message, exception);
            }
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            var fileLogging = Common.Container.Factory.Resolve<FileLogging>();
            fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Stop waiting for requests.", exception: null);
            // Cancel is issued first so the wait loop quits instead of queueing events to an agent
            // about to be disposed.
            this._tokenSource.Cancel();

            if (ZALDETIXConsumer != null)
            {
                ZALDETIXConsumer.XLyncUnsolicitedSipAddressList -= OnXLyncUnsolicitedSipAddressList;
                ZALDETIXConsumer.Stop();
            }

            if (this._serverAgent != null)
            {
                this._serverAgent.Dispose();
            }

            fileLogging.Stop();
        }

        /// <summary>
        /// Called when [console] is started and the service started in console mode. This method replaces the OnStart method.
        /// </summary>
        /// <param name="args">The arguments.</param>
        public void StartConsole(string[] args)
        {
            this.OnStart(args);
        }

        /// <summary>
        /// Stops the console. This method replaces the OnStop method when running as console application.
        /// </summary>
        public void StopConsole()
        {
            this.OnStop();
        }

        private void OnSessionStateChanged(ZALDETIXConsumer.ZALDETIXSessionStateChangedEvent e)
        {
            var fileLogging = Common.Container.Factory.Resolve<FileLogging>();
            fileLogging.ToTrace(TraceLevel.Verbose, ToString(), $"State:{e.SessionState}, Context:{e.SessionContext}", exception: null);

            // Authentication is answered on demand each time the session asks for it, including
            // after a reconnect.
            if (e.SessionState == ZALDETIXConsumer.ZALDETIXSessionState.AuthenticationRequired)
            {
                e.Consumer.BeginAuthentication(ZALDETIXConsumer.ZALDETIXSessionContext.LyncFrontEnd, "ZALDETIXLyncFEService", "lyncfrontend", "access", 45);
            }

            if (e.SessionState == ZALDETIXConsumer.ZALDETIXSessionState.AuthenticationPassed)
            {
                // After authentication the full current list is fetched once and fed through the
                // same handler as the unsolicited pushes.
                e.Consumer.BeginXLyncSipAddressList(ar =>
                {
                    try
                    {
                        var list = e.Consumer.EndXLyncSipAddressList(ar);
                        this.OnXLyncUnsolicitedSipAddressList(list);
                    }
                    catch (Exception ex)
                    {
                        // This runs on an asynchronous callback thread where an unhandled
                        // exception could end the process, so every failure is caught and logged.
                        fileLogging.ToTrace(TraceLevel.Error, ToString(), "OnSessionStateChanged failed.", ex);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Called when Lync Endpoints register SIP addresses
        /// </summary>
        /// <param name="list">Array of SIP addresses.</param>
        private void OnXLyncUnsolicitedSipAddressList(string[] list)
        {
            // Clear and AddRange are not atomic; a reader running at the same moment can see an
            // empty or partial list.
            SipAddresses.Clear();
            SipAddresses.AddRange(list);
            var fileLogging = Common.Container.Factory.Resolve<FileLogging>();
            fileLogging.ToTrace(TraceLevel.Verbose, ToString(), $"OnXLyncUnsolicitedSipAddressList - {SipAddresses.Count} registered SIP addresses.", exception: null);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            // Sets the service name, that will show up in the service manager.
            this.ServiceName = "WindowsService";
        }
    }
}
