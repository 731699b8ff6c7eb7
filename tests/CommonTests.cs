/*
 * Unit tests for the shared helpers: argument parsing, turning a user agent into endpoint kinds,
 * pulling a SIP address out of a header, the daily log file with removal of old files, and the
 * factory container's registrations. The logging tests write and read real files under the common
 * application data folder and build file names from today's date. The container test works on the
 * process-wide Container.Factory, so it unregisters its type at the end to leave later resolves of
 * Uri unaffected.
 */
namespace ZALDETIX.LyncFEService.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Common;
    using Xunit;

    public class CommonTests
    {
        /// <summary>
        /// The folder the logging tests expect FileLogging to write to; both tests name files in it
        /// as the date in yyyy-MM-dd form plus the .log suffix.
        /// </summary>
        private static readonly string LogsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AssemblyInfo.Company, "ZALDETIX", "Logs");

        [Fact]
        public void ArgumentParserReadsSwitchesAndValues()
        {
            // Covers each prefix (-, --, /), both separators (= and :), a quoted value, values
            // holding a backslash or a colon, and a repeated key; b is expected to read 1, so the
            // first occurrence wins over -b=9.
            var parser = new ArgumentParser(new[] { "-a", "--b=1", "/c:2", "-d", "\"x y\"", "-b=9", "-path", @"C:\dir", "-host", "localhost:5310", "-e" });

            Assert.True(parser.GetBoolean("a"));
            Assert.Equal("1", parser.GetString("b"));
            Assert.Equal("2", parser.GetString("c"));
            Assert.Equal("x y", parser.GetString("d"));
            Assert.Equal(@"C:\dir", parser.GetString("path"));
            Assert.Equal("localhost:5310", parser.GetString("host"));
            Assert.True(parser.GetBoolean("e"));
            // An absent key reads as false and as an empty string, not null.
            Assert.False(parser.GetBoolean("missing"));
            Assert.Equal(string.Empty, parser.GetString("missing"));
        }

        /// <summary>
        /// Details are the text inside the parentheses; a user agent with no known client prefix,
        /// including an empty one, gives None for both kinds and null details.
        /// </summary>
        [Theory]
        [InlineData("iPhoneLync/5.4.1087.0 (iPhone iOS 8.1.2)", EndpointType.Mobile, SpecificEndpointType.Iphone, "iPhone iOS 8.1.2")]
        [InlineData("iPadLync/5.4.1087.0 (iPad iOS 8.1.2)", EndpointType.Mobile, SpecificEndpointType.Ipad, "iPad iOS 8.1.2")]
        [InlineData("AndroidLync/5.4.1087.0 (Nexus 5 Android 5.0)", EndpointType.Mobile, SpecificEndpointType.Android, "Nexus 5 Android 5.0")]
        [InlineData("WPLync/5.4.1087.0 (Lumia 920 Windows Phone 8.0)", EndpointType.Mobile, SpecificEndpointType.WindowsPhone, "Lumia 920 Windows Phone 8.0")]
        [InlineData("UCCAPI/4.0.7577.0 OC/4.0.7577.0 (Microsoft Lync 2010)", EndpointType.Desktop, SpecificEndpointType.Lync, "Microsoft Lync 2010")]
        [InlineData("OCPhone/4.0.7577.4398 (Microsoft Lync 2010 Phone Edition)", EndpointType.Phone, SpecificEndpointType.LyncPhone, "Microsoft Lync 2010 Phone Edition")]
        [InlineData("Mozilla/5.0 (X11)", EndpointType.None, SpecificEndpointType.None, null)]
        [InlineData("", EndpointType.None, SpecificEndpointType.None, null)]
        public void ParseLyncEndpointFindsTheClient(string userAgent, EndpointType endpointType, SpecificEndpointType specificEndpointType, string details)
        {
            var lyncEndpoint = new Utilities().ParseLyncEndpoint(userAgent);

            Assert.Equal(endpointType, lyncEndpoint.EndpointType);
            Assert.Equal(specificEndpointType, lyncEndpoint.SpecificEndpointType);
            Assert.Equal(details, lyncEndpoint.Details);
        }

        [Fact]
        public void GetSipAddressTakesTheFirstBareAddress()
        {
            var utilities = new Utilities();

            // Case is kept as written; from the comma-separated list the first sip: entry is taken
            // and the others are ignored.
            Assert.Equal("sip:User01@contoso.com", utilities.GetSipAddress("\"User One\" <sip:User01@contoso.com>;tag=1"));
            Assert.Equal("sip:user02@lync.example", utilities.GetSipAddress("XLyncUnsolicitedSipAddressList-2,1,270,sip:user02@lync.example,sip:user01@lync.example,,"));
        }

        [Fact]
        public void FileLoggingWritesTheEntryToTheDaysFile()
        {
            var message = "Entry " + Guid.NewGuid();
            var fileLogging = new FileLogging();
            fileLogging.Start();
            fileLogging.ToTrace(TraceLevel.Info, "Test", message);
            // Stop comes before the read, so the entry is expected to be on disk by then.
            fileLogging.Stop();

            Assert.Contains(message, File.ReadAllText(Path.Combine(LogsPath, $"RenroTec.{DateTime.Now:yyyy-MM-dd}.log")));
        }

        [Fact]
        public void FileLoggingDeletesLogsOfLogsToKeepDaysAgoOnStart()
        {
            Directory.CreateDirectory(LogsPath);
            // One file 14 days old and one 13 days old pin the keep window at its edge: Start must
            // delete the first and leave the second.
            var old = Path.Combine(LogsPath, $"RenroTec.{DateTime.Today.AddDays(-14):yyyy-MM-dd}.log");
            var newer = Path.Combine(LogsPath, $"RenroTec.{DateTime.Today.AddDays(-13):yyyy-MM-dd}.log");
            File.WriteAllText(old, string.Empty);
            File.WriteAllText(newer, string.Empty);

            var fileLogging = new FileLogging();
            fileLogging.Start();
            fileLogging.Stop();

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(newer));
            // Removes the kept file so a rerun starts with the same folder contents.
            File.Delete(newer);
        }

        [Fact]
        public void ContainerKeepsTheFirstRegistrationAndGivesDefaultForAnUnknownType()
        {
            // The second registration for the same type is ignored, and a type never registered
            // resolves to null rather than throwing.
            Container.Factory.Register<Uri>(() => new Uri("http://first.example/"));
            Container.Factory.Register<Uri>(() => new Uri("http://second.example/"));

            Assert.Equal(new Uri("http://first.example/"), Container.Factory.Resolve<Uri>());
            Assert.Null(Container.Factory.Resolve<Version>());
            Container.Factory.Unregister<Uri>();
        }
    }
}
