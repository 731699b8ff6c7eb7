namespace ZALDETIX.LyncFEService.Common
{
    /// <summary>
    /// Represents a Lync endpoint type
    /// </summary>
    public enum EndpointType
    {
        /// <summary>
        /// None is zero, the enum default, and is what ParseLyncEndpoint returns when no client
        /// token matches.
        /// </summary>
        None = 0,
        Mobile,
        Desktop,
        Phone
    }

    /// <summary>
    /// Represents a specific Lync endpoint type
    /// </summary>
    public enum SpecificEndpointType
    {
        /// <summary>
        /// None pairs with EndpointType.None for unrecognised clients.
        /// </summary>
        None = 0,
        Android,
        Iphone,
        Ipad,
        WindowsPhone,
        Lync,
        LyncPhone
    }
}
