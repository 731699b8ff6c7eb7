namespace ZALDETIX.LyncFEService.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Service;
    using Xunit;

    public class ServiceTests
    {
        /// <summary>
        /// Builds one REGISTER as text; Content-Length 4 matches the body tail, so the reader finds
        /// the next request right after it. extraHeader must end in CRLF.
        /// </summary>
        private static string Register(string to, string userAgent, string extraHeader = "")
        {
            return $"REGISTER sip:lync.example SIP/2.0\r\nTo: {to};tag=1\r\nUser-Agent: {userAgent}\r\n{extraHeader}Content-Length: 4\r\n\r\nbody";
        }

        [Fact]
        public void OnlyAPhoneRegisterLandsInTheSipAddressesUntilItsSignOut()
        {
            var windowsService = new WindowsService();
            windowsService.StartConsole(new string[0]);
            try
            {
                using (var client = new TcpClient("127.0.0.1", 5060))
                {
                    // Only the two iPhone registrations are expected to count; the desktop and
                    // iPad ones are not, and the last, mixed-case address is expected back
                    // lowercased.
                    var requests = Register("<sip:user04@lync.example>", "iPhoneLync/5.4.1087.0 (iPhone iOS 8.1.2)")
                        + Register("<sip:user05@lync.example>", "UCCAPI/4.0.7577.0 OC/4.0.7577.0 (Microsoft Lync 2010)")
                        + Register("<sip:user06@lync.example>", "iPadLync/5.4.1087.0 (iPad iOS 8.1.2)")
                        + Register("\"User One\" <sip:User01@Lync.Example>", "iPhoneLync/5.4.1087.0 (iPhone iOS 8.1.2)");
                    var bytes = Encoding.UTF8.GetBytes(requests);
                    client.GetStream().Write(bytes, 0, bytes.Length);

                    var stopwatch = Stopwatch.StartNew();
                    while (WindowsService.SipAddresses.Count < 2 && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
                        Thread.Sleep(50);
                    // Expires: 0 signs user04 out, which should take it off the list.
                    bytes = Encoding.UTF8.GetBytes(Register("<sip:user04@lync.example>", "iPhoneLync/5.4.1087.0 (iPhone iOS 8.1.2)", "Expires: 0\r\n"));
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    while (WindowsService.SipAddresses.Contains("sip:user04@lync.example") && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
                        Thread.Sleep(50);
                    // The extra wait lets any late addition show up before the exact-list
                    // assertion.
                    Thread.Sleep(500);
                    Assert.Equal(new[] { "sip:user01@lync.example" }, WindowsService.SipAddresses);
                }
            }
            finally
            {
                windowsService.StopConsole();
            }
        }

        [Fact]
        public void HelpPrintsTheUsageAndWaitsForAKey()
        {
            var stdout = Console.Out;
            var stdin = Console.In;
            var output = new StringWriter();
            // A single newline supplies the key press that Main waits for after printing the
            // usage.
            var input = new StringReader("\n");
            Console.SetOut(output);
            Console.SetIn(input);
            try
            {
                Program.Main(new[] { "-help" });
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetIn(stdin);
            }

            Assert.StartsWith("ZALDETIXLyncFEService [-debug] [-help] [-s install | uninstall | start | stop]", output.ToString());
            Assert.Contains("-s stop      Stop the Windows service.", output.ToString());
            // Peek returning -1 shows Main read that key press.
            Assert.Equal(-1, input.Peek());
        }
    }
}
