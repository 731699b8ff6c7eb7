// Stand-in for the Lync Server SDK (ServerAgent.dll, Microsoft.Rtc.Sip) and the Front End server,
// which can't be had here. Only the members that the service calls.
namespace Microsoft.Rtc.Sip
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a SIP header.
    /// </summary>
    public class Header
    {
        public Header(string type, string value)
        {
            this.Type = type.Trim().ToLowerInvariant();
            this.Value = value.Trim();
        }

        /// <summary>
        /// Gets the header name, lowercased.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the header value, trimmed.
        /// </summary>
        public string Value { get; private set; }
    }

    /// <summary>
    /// Represents a SIP message.
    /// </summary>
    public class Message
    {
        public Message(List<Header> allHeaders)
        {
            this.AllHeaders = allHeaders;
        }

        public List<Header> AllHeaders { get; private set; }
    }

    /// <summary>
    /// Represents a SIP request.
    /// </summary>
    public class Request : Message
    {
        public Request(List<Header> allHeaders)
            : base(allHeaders)
        {
        }
    }

    /// <summary>
    /// Hands a received request to the method that the manifest's script dispatches to.
    /// </summary>
    public class RequestReceivedEventArgs : EventArgs
    {
        public RequestReceivedEventArgs(Request request)
        {
            this.Request = request;
        }

        public Request Request { get; private set; }
    }
}
