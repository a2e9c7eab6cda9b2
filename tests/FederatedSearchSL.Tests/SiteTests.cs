/*
 * Starts the web site as a child process and sends real HTTP requests to GetOpenSearchDef.aspx. In
 * its constructor, Site picks a port, finds start.sh by walking up from the test binaries, passes
 * the port in PORT and polls until the site stops answering 502. xUnit builds it once for
 * SiteTests through IClassFixture and disposes it after the class's last test. SiteTests reuses
 * the fixture's HttpClient, so every query is relative to the same base address, and checks the
 * description files and error answers for the bing and osdx actions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace FederatedSearchSL.Tests
{
    /// <summary>
    /// Runs the README's start command on a free port for the tests of one class, and stops it by
    /// its process id.
    /// </summary>
    public class Site : IDisposable
    {
        readonly Process _server;
        public readonly HttpClient Client = new HttpClient();

        public Site()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped at once so
            // the server can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string root = AppDomain.CurrentDomain.BaseDirectory, script;
            // Each pass moves root up one directory until FederatedSearchSL.Web/start.sh exists
            // below it; the trailing slash is trimmed first, otherwise GetDirectoryName would
            // return the same directory.
            while (!File.Exists(script = Path.Combine(root, "FederatedSearchSL.Web", "start.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var start = new ProcessStartInfo(script) { UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = port.ToString();
            _server = Process.Start(start);
            Client.BaseAddress = new Uri("http://127.0.0.1:" + port + "/GetOpenSearchDef.aspx");

            // The first request also starts the ASP.NET application; until then nginx answers 502.
            for (DateTime end = DateTime.Now.AddMinutes(2); ; Thread.Sleep(500))
            {
                try
                {
                    // .Result wraps connection failures in AggregateException, which the filter
                    // swallows until the two-minute deadline; after that the exception escapes the
                    // constructor.
                    if (Client.GetAsync("").Result.StatusCode != HttpStatusCode.BadGateway)
                        return;
                }
                catch (AggregateException) when (DateTime.Now < end) { }
                // Ends the wait early if start.sh has exited. Dispose runs here because a throwing
                // constructor leaves no fixture object to dispose later.
                if (DateTime.Now > end || _server.HasExited)
                {
                    Dispose();
                    throw new Exception("The site did not start");
                }
            }
        }

        public void Dispose()
        {
            // kill without a signal option sends SIGTERM to the process id; the ten-second wait
            // returns even if the process has not ended.
            if (!_server.HasExited)
                Process.Start("kill", _server.Id.ToString()).WaitForExit();
            _server.WaitForExit(10000);
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        static readonly XNamespace Os = "http://a9.com/-/spec/opensearch/1.1/";
        readonly HttpClient _client;

        public SiteTests(Site site)
        {
            _client = site.Client;
        }

        HttpResponseMessage Get(string query)
        {
            // The query is appended to the base address, so Get("action=x") requests
            // GetOpenSearchDef.aspx?action=x.
            return _client.GetAsync("?" + query).Result;
        }

        static XElement Osdx(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/opensearchdescription+xml", response.Content.Headers.ContentType.MediaType);
            return XDocument.Load(response.Content.ReadAsStreamAsync().Result).Root;
        }

        [Fact]
        public void BingActionSendsASiteSearchFile()
        {
            HttpResponseMessage response = Get("action=bing&sn=My%20Site&url=www.example.com/blog");

            XElement osdx = Osdx(response);
            Assert.Equal("attachment; filename=My+Site.osdx", response.Content.Headers.GetValues("Content-Disposition").Single());
            Assert.Equal("My Site", (string)osdx.Element(Os + "ShortName"));
            XElement url = Assert.Single(osdx.Elements(Os + "Url"));
            Assert.Equal("application/rss+xml", (string)url.Attribute("type"));
            Assert.Equal("http://www.bing.com/search?q=site%3Ahttp%3A%2F%2Fwww.example.com%2Fblog+{searchTerms}&format=rss", (string)url.Attribute("template"));
        }

        [Fact]
        public void OsdxActionSendsTheGivenTemplates()
        {
            XElement osdx = Osdx(Get("action=osdx&sn=Example&d=Example%20search"
                + "&atom=" + Uri.EscapeDataString("http://example.com/atom?q={searchTerms}")
                + "&html=" + Uri.EscapeDataString("example.com/?q={searchTerms}")
                + "&rss=" + Uri.EscapeDataString("http://example.com/rss?q={searchTerms}")));

            Assert.Equal("Example", (string)osdx.Element(Os + "ShortName"));
            Assert.Equal("Example search", (string)osdx.Element(Os + "Description"));
            Assert.Equal(new[] {
                    "application/atom+xml http://example.com/atom?q={searchTerms}",
                    "text/html http://example.com/?q={searchTerms}",
                    "application/rss+xml http://example.com/rss?q={searchTerms}" },
                osdx.Elements(Os + "Url").Select(u => u.Attribute("type").Value + " " + u.Attribute("template").Value));
        }

        [Fact]
        public void UnknownActionFailsAndNoShortNameRendersThePage()
        {
            HttpResponseMessage unknown = Get("action=nothing");
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
            Assert.Contains("Invalid action specified", unknown.Content.ReadAsStringAsync().Result);

            // With sn missing, the osdx action renders the HTML page with no attachment header
            // instead of a file.
            HttpResponseMessage page = Get("action=osdx&d=Example%20search");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
            Assert.False(page.Content.Headers.Contains("Content-Disposition"));
        }
    }
}
