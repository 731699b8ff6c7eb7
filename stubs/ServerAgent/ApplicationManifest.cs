// Stand-in for the Lync Server SDK (ServerAgent.dll, Microsoft.Rtc.Sip) and the Front End server,
// which can't be had here. Only the members that the service calls.
namespace Microsoft.Rtc.Sip
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary>
    /// Represents an application manifest: which requests reach the application and the method
    /// its script dispatches them to.
    /// </summary>
    public class ApplicationManifest
    {
        private static readonly XNamespace Lcs = "http://schemas.microsoft.com/lcs/2006/05";

        private readonly string _xml;

        private ApplicationManifest(string xml)
        {
            this._xml = xml;
            this.MethodNames = new string[0];
        }

        /// <summary>
        /// Gets the application URI, set by Compile.
        /// </summary>
        public string ApplicationUri { get; private set; }

        internal string[] MethodNames { get; private set; }

        internal string DispatchMethod { get; private set; }

        /// <summary>
        /// Creates the application manifest from an application manifest XML file.
        /// </summary>
        public static ApplicationManifest CreateFromFile(string path)
        {
            return new ApplicationManifest(File.ReadAllText(path));
        }

        /// <summary>
        /// Reads the application URI, the request filter's method names and the method named in
        /// the script's Dispatch("...").
        /// </summary>
        public void Compile()
        {
            var errors = new List<string>();
            XElement root;
            try
            {
                root = XDocument.Parse(this._xml).Root;
            }
            catch (Exception exception)
            {
                throw new CompilerErrorException(new[] { exception.Message });
            }

            var uri = (string)root.Attribute(Lcs + "appUri");
            var methodNames = (string)root.Element(Lcs + "requestFilter")?.Attribute("methodNames");
            var dispatch = Regex.Match((string)root.Element(Lcs + "splScript") ?? string.Empty, @"Dispatch\(\s*""(\w+)""");

            if (root.Name != Lcs + "applicationManifest" || string.IsNullOrWhiteSpace(uri))
                errors.Add("The root element must be an applicationManifest with an appUri.");
            if (string.IsNullOrWhiteSpace(methodNames))
                errors.Add("The requestFilter element has no methodNames.");
            if (!dispatch.Success)
                errors.Add("The splScript has no Dispatch(\"method\").");
            if (errors.Count > 0)
                throw new CompilerErrorException(errors.ToArray());

            this.ApplicationUri = uri;
            this.MethodNames = methodNames.Split(',').Select(x => x.Trim().ToUpperInvariant()).ToArray();
            this.DispatchMethod = dispatch.Groups[1].Value;
        }
    }
}
