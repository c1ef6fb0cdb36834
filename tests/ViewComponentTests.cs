/*
 * Checks the script and stylesheet view components in two ways: the rendered home page must
 * contain exact stamped markup, and direct Invoke calls must yield view models that mark empty or
 * missing sources as not existing. It also pins the order and omission rules of the script
 * attribute string.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Microsoft.Extensions.DependencyInjection;
using Solroren.CacheBust.Components.Script;
using Solroren.CacheBust.Components.Stylesheet;
using Solroren.CacheBust.Services;

namespace Solroren.CacheBust.Tests
{
    /// <summary>
    /// The two view components, through the example's page and invoked directly on its service.
    /// </summary>
    public class ViewComponentTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public ViewComponentTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task PageRendersLinkAndScriptWithStampedPaths()
        {
            var page = await _factory.CreateClient().GetStringAsync("/");

            var cssTicks = CacheBustServiceTests.Ticks(_factory, "css/site.css");
            var jsTicks = CacheBustServiceTests.Ticks(_factory, "js/site.js");
            // The assertions match whole tags, so any change to attribute order, spacing or the
            // self-closing link breaks them.
            Assert.Contains($"<link rel=\"stylesheet\" href=\"/css/v-{cssTicks}/site.css\" media=\"screen\" />", page);
            Assert.Contains($"<script type=\"text/javascript\" src=\"/js/v-{jsTicks}/site.js\" defer></script>", page);
        }

        [Theory]
        [InlineData("")]
        [InlineData("/js/missing.js")]
        public void ScriptWithEmptyOrMissingSrcDoesNotExist(string src)
        {
            var component = new ScriptViewComponent(_factory.Services.GetRequiredService<ICacheBustService>());

            // The view model is reached through the returned view result's ViewData.
            var model = (ScriptViewModel)((ViewViewComponentResult)component.Invoke(src, "text/javascript", false, false, false, null)).ViewData!.Model!;

            // Missing files do not throw here as they do in the service; the model reports them
            // instead, with an empty source.
            Assert.False(model.Exists);
            Assert.Equal(string.Empty, model.Src);
        }

        [Fact]
        public void StylesheetWithMissingHrefDoesNotExist()
        {
            var component = new StylesheetViewComponent(_factory.Services.GetRequiredService<ICacheBustService>());

            // A null href is treated the same way as a missing file.
            var model = (StylesheetViewModel)((ViewViewComponentResult)component.Invoke(null!, "screen")).ViewData!.Model!;

            Assert.False(model.Exists);
            Assert.Equal(string.Empty, model.Href);
        }

        [Fact]
        public void ScriptAttributesLeaveOutBlankValuesAndFalseFlagsInOrder()
        {
            var all = new ScriptViewModel { FileType = "module", Src = "/a.js", Integrity = "sha384-x", Async = true, Defer = true, NoModule = true };
            var some = new ScriptViewModel { FileType = " ", Src = "/a.js", Integrity = "", Defer = true };

            // Attributes come out in a fixed order: type, src, integrity, then the flags async,
            // defer and nomodule.
            Assert.Equal("type=\"module\" src=\"/a.js\" integrity=\"sha384-x\" async defer nomodule", all.Attributes());
            // A whitespace type, an empty integrity and false flags are all left out, leaving only
            // src and defer.
            Assert.Equal("src=\"/a.js\" defer", some.Attributes());
        }
    }
}
