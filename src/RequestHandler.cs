/*
 * Handles SIP REGISTER requests passed in by the ServerAgent that WindowsService.OnStart builds
 * with this handler. The To and User-Agent headers are read, and the User-Agent is classified by
 * Utilities.ParseLyncEndpoint. For mobile endpoints other than iPad, the SIP address from the To
 * header is registered with the shared ZALDETIXConsumer on sign-in, or unregistered when Expires
 * is 0. All other endpoints only produce trace output.
 */
namespace ZALDETIX.LyncFEService
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceProcess;
    using Common;
    using Microsoft.Rtc.Sip;
    using Service;

    /// <summary>
    /// Represents the request handler.
    /// </summary>
    public class RequestHandler
    {
        /// <summary>
        /// Called when a REGISTER request arrives.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        public void OnRegisterReceived(object sender, RequestReceivedEventArgs e)
        {
            var fileLogging = Container.Factory.Resolve<FileLogging>();

            // Headers are matched by exact lowercase Type strings. A missing To or User-Agent
            // becomes an empty value, which ParseLyncEndpoint classifies as None, so no
            // registration follows.
            var allHeaders = e.Request.AllHeaders.Cast<Header>().ToList();
            var expiresHeader = allHeaders.FirstOrDefault(x => x.Type == "expires");
            var user = (allHeaders.FirstOrDefault(x => x.Type == "to") ?? new Header("to", string.Empty)).Value;
            var userAgent =  (allHeaders.FirstOrDefault(x => x.Type == "user-agent") ?? new Header("user-agent", string.Empty)).Value;
            var utilities = new Utilities();
            // Details holds the last parenthesised part of the User-Agent and is sent to the
            // consumer as the endpoint text.
            var lyncEndpoint = utilities.ParseLyncEndpoint(userAgent);
            // A REGISTER with Expires 0 removes the binding under SIP rules, so this is treated as
            // a sign-out, and a phone client's SIP address is unregistered.
            if (expiresHeader != null && expiresHeader.Value == "0")
            {
                // User has logged out.
                fileLogging.ToTrace(TraceLevel.Warning, this.ToString(), "User has logged out.", exception: null);
                fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "User: " + user, exception: null);
                // Uses the same mobile-but-not-iPad filter as sign-in, so sign-out is reported for
                // the same kinds of endpoint; false marks removal.
                if (lyncEndpoint.EndpointType == EndpointType.Mobile && lyncEndpoint.SpecificEndpointType != SpecificEndpointType.Ipad)
                {
                    WindowsService.ZALDETIXConsumer.XLyncSipRegister(utilities.GetSipAddress(user).ToLower(), lyncEndpoint.Details, false);
                }

                return;
            }

            fileLogging.ToTrace(TraceLevel.Warning, this.ToString(), "User has logged in.", exception: null);

            fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "User: " + user, exception: null);
            fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "EndpointType: " + lyncEndpoint.EndpointType, exception: null);
            fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "SpecificEndpointType: " + lyncEndpoint.SpecificEndpointType, exception: null);
            fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "Details: " + lyncEndpoint.Details, exception: null);
            fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), "UserAgent: " + userAgent, exception: null);

            if (lyncEndpoint.EndpointType == EndpointType.Mobile && lyncEndpoint.SpecificEndpointType != SpecificEndpointType.Ipad)
            {
                var sipAddress = utilities.GetSipAddress(user).ToLower();
                var endpoint = lyncEndpoint.Details;
                fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), $"Prepare to register a SIP address; SIP address:{sipAddress}, Endpoint:{endpoint}", exception: null);
                WindowsService.ZALDETIXConsumer.XLyncSipRegister(sipAddress, endpoint, true);
                fileLogging.ToTrace(TraceLevel.Verbose, this.ToString(), $"SIP address was registered; SIP address:{sipAddress}, Endpoint:{endpoint}", exception: null);
            }
        }
    }
}
