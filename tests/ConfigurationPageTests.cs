/*
 * Runs the serve-page script, found relative to the test binaries, under bash on a free port, and
 * reads the page URL from the script's first output line. The test then checks a round trip. The
 * text area starts empty. A posted form with two CRLF-separated addresses is answered by a 302 to
 * /monitoring.aspx. Both addresses are then shown again, separated by LF.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Sydenor.Tests
{
    public class ConfigurationPageTests
    {
        /// <summary>
        /// Captures each hidden field whose name starts with two underscores, with its value, so
        /// the page's state fields can be posted back.
        /// </summary>
        private static readonly Regex HiddenField = new Regex("name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"");
        /// <summary>
        /// Skips at most one line break after the opening tag, which HTML drops from a textarea.
        /// </summary>
        private static readonly Regex TextBox = new Regex("<textarea[^>]*>\\r?\\n?([^<]*)</textarea>");

        private static HttpWebResponse Send(string url, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed, so the test can check the 302 and its Location header.
            request.AllowAutoRedirect = false;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter body = new StreamWriter(request.GetRequestStream()))
                    body.Write(form);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        private static string Read(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void PageStoresTheAddressesGivenOnePerLineAndShowsThemAgain()
        {
            string serve = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../002_SydenorSharePointWarmUp/serve-page");
            ProcessStartInfo start = new ProcessStartInfo("bash", serve) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["PORT"] = WarmUpTests.FreePort().ToString();
            Process server = Process.Start(start);
            try
            {
                string url = server.StandardOutput.ReadLine();
                string page = null;
                // Polls once a second while the server starts; the 61st WebException in a row ends
                // the test.
                for (int tries = 0; page == null; tries++)
                {
                    try
                    {
                        page = Read(Send(url, null));
                    }
                    catch (WebException) when (tries < 60)
                    {
                        Thread.Sleep(1000);
                    }
                }
                Assert.Equal(string.Empty, TextBox.Match(page).Groups[1].Value);

                // Posts every hidden field back URL-encoded, then AdditionalUrl with the two
                // addresses, then the Save button's name and value.
                string form = string.Concat(HiddenField.Matches(page).Cast<Match>().Select(field => $"{field.Groups[1]}={Uri.EscapeDataString(field.Groups[2].Value)}&"))
                    + "AdditionalUrl=" + Uri.EscapeDataString("http://a.test/\r\nhttp://b.test/") + "&BtnSetAdditionalUrl=Save";
                using (HttpWebResponse saved = Send(url, form))
                {
                    Assert.Equal(HttpStatusCode.Found, saved.StatusCode);
                    Assert.Equal("/monitoring.aspx", saved.Headers["Location"]);
                }
                Assert.Equal("http://a.test/\nhttp://b.test/", TextBox.Match(Read(Send(url, null))).Groups[1].Value);
            }
            finally
            {
                // Sends kill's default signal to the server, then waits for it to end.
                Process.Start("kill", server.Id.ToString()).WaitForExit();
                server.WaitForExit();
            }
        }
    }
}
