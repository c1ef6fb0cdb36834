/*
 * Checks the stamping service against real files in the example's web root: each expected stamp is
 * rebuilt from the file's last write time, and query mode, disabled or unknown settings, and
 * missing files are covered by hosts derived through WithWebHostBuilder. The path-mode cases also
 * request the stamped URL, so they test the middleware and static files along with the service.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Solroren.CacheBust.Services;

namespace Solroren.CacheBust.Tests
{
    /// <summary>
    /// Runs the library as the example app joins it, and takes the service from its container.
    /// </summary>
    public class CacheBustServiceTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public CacheBustServiceTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// The last write time, in ticks, of a file under the example's web root.
        /// </summary>
        internal static long Ticks(WebApplicationFactory<Program> factory, string rootRelativePath)
        {
            var webRoot = factory.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath;
            // Takes the local last write time, which is the value the expected stamps are built
            // from.
            return File.GetLastWriteTime(Path.Combine(webRoot, rootRelativePath)).Ticks;
        }

        /// <summary>
        /// The second case shows that a path without a leading slash still gets a rooted result,
        /// with the stamp segment placed directly under the root.
        /// </summary>
        [Theory]
        [InlineData("/css/site.css", "/css/v-{0}/site.css", "body { font-family: sans-serif; }\n")]
        [InlineData("print.css", "/v-{0}/print.css", "@media print { body { color: black; } }\n")]
        public async Task PathModeStampsThePathAndTheStampedPathIsServed(string path, string expected, string text)
        {
            var service = _factory.Services.GetRequiredService<ICacheBustService>();

            var stamped = service.FingerPrint(path);

            // The leading slash is trimmed because Path.Combine discards the web root when its
            // second argument is rooted.
            Assert.Equal(string.Format(expected, Ticks(_factory, path.TrimStart('/'))), stamped);
            // A 200 status and the file's exact text show that the stamped URL reaches the
            // original file.
            var response = await _factory.CreateClient().GetAsync(stamped);
            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal(text, await response.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("/js/site.js", "/js/site.js?v={0}")]
        [InlineData("/js/site.js?x=1", "/js/site.js?x=1&v={0}")]
        public void QueryModeAppendsTheStampAsQuery(string path, string expected)
        {
            // The derived host only overrides configuration, so the same file and ticks apply:
            // "/js/site.js?x=1" gives "/js/site.js?x=1&v=<ticks>", joining onto an existing query
            // with an ampersand.
            var factory = _factory.WithWebHostBuilder(b => b.UseSetting("Solroren.CacheBust:Mode", "query"));
            var service = factory.Services.GetRequiredService<ICacheBustService>();

            Assert.Equal(string.Format(expected, Ticks(factory, "js/site.js")), service.FingerPrint(path));
        }

        /// <summary>
        /// The mode "Path" is expected to count as unknown, so mode matching is case-sensitive
        /// while "query" selects query mode.
        /// </summary>
        [Theory]
        [InlineData("Enabled", "false")]
        [InlineData("Mode", "Path")]
        public void DisabledOrUnknownModeLeavesThePathUnchanged(string key, string value)
        {
            var factory = _factory.WithWebHostBuilder(b => b.UseSetting("Solroren.CacheBust:" + key, value));
            var service = factory.Services.GetRequiredService<ICacheBustService>();

            Assert.Equal("/css/site.css", service.FingerPrint("/css/site.css"));
        }

        [Fact]
        public void MissingFileThrows()
        {
            var service = _factory.Services.GetRequiredService<ICacheBustService>();

            // The service throws for a missing file, while the view components below report it
            // through Exists instead.
            Assert.Throws<FileNotFoundException>(() => service.FingerPrint("/css/missing.css"));
        }
    }
}
