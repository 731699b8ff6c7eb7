namespace ZALDETIX.LyncFEService.Service
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    using ZALDETIX.LyncFEService.Common;

    /// <summary>
    /// Represents a Windows service installer.
    /// </summary>
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer
    {
        /// <summary>
        /// The container.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsServiceInstaller"/> class.
        /// </summary>
        public WindowsServiceInstaller()
        {
            this.InitializeComponent();

            ////http://www.codeproject.com/Articles/6122/C-Windows-Service-The-Basics
            var process = new ServiceProcessInstaller();
            var service = new ServiceInstaller();

            // Configure the service.
            process.Account = ServiceAccount.LocalSystem;
            // This name must match the name Program passes to ServiceController for "-s start" and
            // "-s stop".
            service.ServiceName = "ZALDETIXLyncFEService";
            service.DisplayName = AssemblyInfo.Title;
            service.Description = AssemblyInfo.Description;
            // Automatic start brings the service up at boot; OnStart then waits for the server
            // process itself.
            service.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] { process, service });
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
