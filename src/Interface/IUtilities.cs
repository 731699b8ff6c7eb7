namespace ZALDETIX.LyncFEService.Interface
{
    using Model;

    /// <summary>
    /// Represents the interface for Utilities class.
    /// </summary>
    public interface IUtilities
    {
        /// <summary>
        /// Parses the User-Agent header and based on the contents finds out the device type and model 
        /// </summary>
        /// <param name="userAgent">User-Agent header.</param>
        /// <returns>Client device.</returns>
        LyncEndpoint ParseLyncEndpoint(string userAgent);

        /// <summary>
        /// Gets the first SIP address from the text string.
        /// "XLyncUnsolicitedSipAddressList-2,1,270,sip:user02@lync.example,sip:user01@lync.example,," returns "sip:user02@lync.example".
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The first SIP address from the text string.
        /// </returns>
        string GetSipAddress(string text);
    }
}
