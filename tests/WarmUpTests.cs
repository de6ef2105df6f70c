/*
 * Exercises the warm-up feature receiver and its job on the in-memory farm. Each test instance
 * adds a fresh Central Administration and content web application to the static services, and
 * Activate adds the feature under that instance's own new id before calling the receiver. The
 * tests check what activation installs and keeps, the refusal on a content web application, the
 * cleanup on deactivation, and which addresses the job requests from a local HttpListener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Sydenor.SharePoint.WarmUp;
using Sydenor.SharePoint.WarmUp.Feature;
using Xunit;

namespace Sydenor.Tests
{
    public class WarmUpTests
    {
        private readonly SPWebApplication administration = SPWebService.AdministrationService.WebApplications.Add();
        private readonly SPWebApplication content = SPWebService.ContentService.WebApplications.Add();
        private readonly Guid featureId = Guid.NewGuid();
        private readonly WarmUpEventReceiver receiver = new WarmUpEventReceiver();

        /// <summary>
        /// Binding to port 0 lets the system pick a free loopback port, which is read and then
        /// released for the caller.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Activate(SPWebApplication webApplication) =>
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = webApplication.Features.Add(featureId) });

        [Fact]
        public void ActivationInstallsOneJobAndKeepsStoredAddressesAndOtherJobs()
        {
            // A plain job with the warm-up job's name; the test checks that activation adds its
            // own typed job beside it rather than replacing it.
            SPJobDefinition other = new SPJobDefinition(WarmUpInfo.JobDefinitionName, administration, null, SPJobLockType.Job);
            administration.JobDefinitions.Add(other);
            Activate(administration);
            // The first activation stores an empty string; the value set next must survive the
            // second activation, and no second warm-up job may appear.
            Assert.Equal(string.Empty, administration.Properties[WarmUpInfo.AdditionalUrlPropertyName]);
            administration.Properties[WarmUpInfo.AdditionalUrlPropertyName] = "http://extra/";
            Activate(administration);

            WarmUpJobDefinition job = Assert.Single(administration.JobDefinitions.OfType<WarmUpJobDefinition>());
            Assert.Equal(WarmUpInfo.JobDefinitionName, job.Name);
            Assert.Equal(SPJobLockType.None, job.LockType);
            SPMinuteSchedule schedule = Assert.IsType<SPMinuteSchedule>(job.Schedule);
            // The job runs every 15 minutes, at any second from 0 to 59.
            Assert.Equal(new[] { 15, 0, 59 }, new[] { schedule.Interval, schedule.BeginSecond, schedule.EndSecond });
            Assert.Contains(other, administration.JobDefinitions);
            Assert.Equal("http://extra/", administration.Properties[WarmUpInfo.AdditionalUrlPropertyName]);
        }

        [Fact]
        public void ActivationOnAContentWebApplicationIsRefusedAndUndone()
        {
            // The refusal names the feature id and leaves neither the feature nor any job on the
            // content web application.
            SPException refusal = Assert.Throws<SPException>(() => Activate(content));

            Assert.Equal($"You can activate the feature with ID {featureId} on the Central Administration Web Application only!", refusal.Message);
            Assert.Null(content.Features[featureId]);
            Assert.Empty(content.JobDefinitions);
        }

        [Fact]
        public void DeactivationRemovesTheJobAndTheProperty()
        {
            Activate(administration);
            receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = administration.Features[featureId] });

            Assert.Empty(administration.JobDefinitions);
            Assert.False(administration.Properties.ContainsKey(WarmUpInfo.AdditionalUrlPropertyName));
        }

        [Fact]
        public void JobRequestsEveryWebAndEachExtraAddressSkippingOnesThatAreNoUri()
        {
            string root = $"http://127.0.0.1:{FreePort()}/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            administration.Sites.Add().AllWebs.Add(root + "ca");
            SPSite site = content.Sites.Add();
            site.AllWebs.Add(root + "a");
            site.AllWebs.Add(root + "b");
            Activate(administration);
            // The extra addresses are tab-separated; "not a uri" and a lone space should be
            // skipped, so five requests are expected: three webs and two extras.
            administration.Properties[WarmUpInfo.AdditionalUrlPropertyName] = $"{root}x\tnot a uri\t \t{root}y";

            administration.JobDefinitions.Single().Execute(Guid.NewGuid());
            List<string> paths = new List<string>();
            // Takes up to five requests, waiting ten seconds for each. A timeout ends the loop, so
            // a missing request fails the assertion instead of hanging. Each response is closed so
            // the job's request gets an answer.
            while (paths.Count < 5)
            {
                Task<HttpListenerContext> request = listener.GetContextAsync();
                if (!request.Wait(TimeSpan.FromSeconds(10)))
                    break;
                paths.Add(request.Result.Request.Url.AbsolutePath);
                request.Result.Response.Close();
            }
            listener.Stop();

            // The paths are sorted, so the order in which the job sends its requests does not
            // matter.
            Assert.Equal(new[] { "/a", "/b", "/ca", "/x", "/y" }, paths.OrderBy(path => path));
        }
    }
}
