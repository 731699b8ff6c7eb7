namespace ZALDETIX.LyncFEService.Common
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Interface;
    using Model;

    /// <summary>
    /// Represents is utility class with common functions.
    /// </summary>
    public class Utilities : IUtilities
    {
        /// <summary>
        /// Parses the User-Agent header and based on the contents finds out the device type and model 
        /// </summary>
        /// <param name="userAgent">User-Agent header.</param>
        /// <returns>Client device.</returns>
        public LyncEndpoint ParseLyncEndpoint(string userAgent)
        {
            // Example of user-agent: UCCAPI/3.2.3504.0 OC/3.2.3504.0 (Microsoft Lync 2010 Client)
            const string Pattern = @"[\w]+\/[\d\.]+";
            // IgnoreCase only affects the matching; the tokens are lowercased separately below so
            // the device checks can compare in lowercase.
            var regex = new Regex(Pattern, RegexOptions.IgnoreCase);
            // Each match is a "name/version" token, e.g. "UCCAPI/3.2.3504.0" and "OC/3.2.3504.0"
            // in the sample above; text in parentheses has no slash and is never matched.
            var matches = regex.Matches(userAgent);
            // Each token becomes a two-element array, e.g. ["oc", "3.2.3504.0"], so the Contains
            // checks below test for a whole element, not a substring.
            var userAgentParsed = matches.Cast<Match>().ToList().Select(x => x.ToString().ToLower().Split('/')).ToList();
            LyncEndpoint lyncEndpoint = null;
            // Checks run in priority order and the first hit wins, so a User-Agent naming several
            // clients gets the earliest type in this chain.
            if (userAgentParsed.Any(x => x.Contains("iphonelync")))
            {
                lyncEndpoint = new LyncEndpoint(EndpointType.Mobile, SpecificEndpointType.Iphone);
            }
            else if (userAgentParsed.Any(x => x.Contains("ipadlync")))
            {
                lyncEndpoint = new LyncEndpoint(EndpointType.Mobile, SpecificEndpointType.Ipad);
            }
            else if (userAgentParsed.Any(x => x.Contains("androidlync")))
            {
                lyncEndpoint = new LyncEndpoint(EndpointType.Mobile, SpecificEndpointType.Android);
            }
            else if (userAgentParsed.Any(x => x.Contains("wplync")))
            {
                lyncEndpoint = new LyncEndpoint(EndpointType.Mobile, SpecificEndpointType.WindowsPhone);
            }
            else if (userAgentParsed.Any(x => x.Contains("oc") && !x.Contains("phone")))
            {
                lyncEndpoint = new LyncEndpoint(EndpointType.Desktop, SpecificEndpointType.Lync);
            }
            else if (userAgentParsed.Any(x => x.Contains("ocphone")))
            {
                lyncEndpoint = new LyncEndpoint(EndpointType.Phone, SpecificEndpointType.LyncPhone);
            }

            // Details come from the last parenthesised part, e.g. "(Microsoft Lync 2010 Client)"
            // gives "Microsoft Lync 2010 Client"; with none, Details is the whole User-Agent.
            if (lyncEndpoint != null)
            {
                var detailsStartIndex = userAgent.LastIndexOf('(') + 1;
                var details = userAgent.Substring(detailsStartIndex).Split(')')[0];
                lyncEndpoint.Details = details;
            }

            // Callers never get null; an unrecognised or empty User-Agent yields None/None with
            // Details left unset.
            return lyncEndpoint ?? new LyncEndpoint(EndpointType.None, SpecificEndpointType.None);
        }

        /// <summary>
        /// Gets the first SIP address from the text string, eg. "XLyncUnsolicitedSipAddressList-2,1,270,sip:user02@lync.example,sip:user01@lync.example,," returns "sip:user02@lync.example".
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>"sip:user02@lync.example"</returns>
        public string GetSipAddress(string text)
        {
            // EXAMPLE: XLyncUnsolicitedSipAddressList-2,1,270,sip:user02@lync.example,sip:user01@lync.example,,

            // This string mactches regular expression: FromSipUriRegex="^sip:([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)(:[0-9]{1,5})?"
            // http://blogs.technet.com/b/csps/archive/2012/09/26/improved-lync-from-header-validation-in-cumulative-update-5.aspx
            const string Pattern = @"sip:([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})";
            var regex = new Regex(Pattern, RegexOptions.IgnoreCase);
            var match = regex.Match(text);
            return match.Value;
        }
    }
}
