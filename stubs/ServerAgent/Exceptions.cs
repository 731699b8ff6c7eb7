// Stand-in for the Lync Server SDK (ServerAgent.dll, Microsoft.Rtc.Sip) and the Front End server,
// which can't be had here. Only the members that the service calls.
namespace Microsoft.Rtc.Sip
{
    using System;

    /// <summary>
    /// Thrown by ApplicationManifest.Compile for a manifest it can't read.
    /// </summary>
    public class CompilerErrorException : Exception
    {
        public CompilerErrorException(string[] errorMessages)
            : base("The application manifest failed to compile.")
        {
            this.ErrorMessages = errorMessages;
        }

        public string[] ErrorMessages { get; private set; }
    }

    /// <summary>
    /// Thrown when the application may not connect to the server.
    /// </summary>
    public class UnauthorizedException : Exception
    {
    }

    /// <summary>
    /// Thrown when the server can't be reached.
    /// </summary>
    public class ServerNotFoundException : Exception
    {
        public ServerNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
