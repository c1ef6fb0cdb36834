/*
 * Renders a stylesheet link through a view component: Invoke fingerprints href via the cache-bust
 * service, sets Exists from whether that call threw, and hands href, media query and flag to the
 * shared Stylesheet view.
 */
using Solroren.CacheBust.Services;
using Microsoft.AspNetCore.Mvc;

namespace Solroren.CacheBust.Components.Stylesheet
{
    [ViewComponent(Name = "CacheBustStylesheet")]
    public class StylesheetViewComponent : ViewComponent
    {
        private readonly ICacheBustService _cacheBustService;
        public StylesheetViewComponent(ICacheBustService cacheBustService)
        {
            _cacheBustService = cacheBustService;
        }

        public IViewComponentResult Invoke(string href, string mediaQuery)
        {
            var newHref = string.Empty;
            var exists = false;
            // Unlike the script component there is no empty check, so with fingerprinting enabled
            // an empty href resolves to the web root folder, which is not a file, and the service
            // throws, leaving Exists false.
            try
            {
                newHref = _cacheBustService.FingerPrint(href);
                exists = true;
            }
            catch (FileNotFoundException)
            {
                exists = false;
            }
            catch (Exception)
            {
                exists = false;
            }

            var stylesheetViewModel = new StylesheetViewModel
            {
                Exists = exists,
                Href = newHref,
                MediaQuery = mediaQuery
            };

            return View("~/Views/Components/CacheBust/Stylesheet.cshtml", stylesheetViewModel);
        }
    }

    public class StylesheetViewModel
    {
        public bool Exists { get; set; } = false;

        public string Href { get; set; }

        public string MediaQuery { get; set; }
    }

}
