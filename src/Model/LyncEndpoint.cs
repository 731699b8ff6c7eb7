namespace ZALDETIX.LyncFEService.Model
{
    using Common;

    /// <summary>
    /// Represents an endpoint
    /// </summary>
    public class LyncEndpoint
    {
        /// <summary>
        /// Initializes a new instance of the LyncEndpoint class.
        /// </summary>
        /// <param name="endpointType">Type of the endpoint.</param>
        /// <param name="specificEndpointType">Type of the specific endpoint.</param>
        public LyncEndpoint(EndpointType endpointType, SpecificEndpointType specificEndpointType)
        {
            // Both types are fixed at construction; only Details can be set afterwards.
            this.EndpointType = endpointType;
            this.SpecificEndpointType = specificEndpointType;
        }

        /// <summary>
        /// Gets the type of the endpoint.
        /// </summary>
        public EndpointType EndpointType { get; private set; }

        /// <summary>
        /// Gets the type of the specific endpoint.
        /// </summary>
        public SpecificEndpointType SpecificEndpointType { get; private set; }

        /// <summary>
        /// Gets or sets the Lync version string.
        /// </summary>
        public string Details { get; set; }
    }
}
