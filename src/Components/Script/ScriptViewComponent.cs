/*
 * Renders a script tag through a view component. Invoke asks the cache-bust service for a
 * fingerprinted path and records whether that lookup succeeded. It then passes both, with the tag
 * options, to the shared Script view. The view model's Attributes method turns those options into
 * the tag's attribute text.
 */
using Solroren.CacheBust.Services;
using Microsoft.AspNetCore.Mvc;

namespace Solroren.CacheBust.Components.Script
{

    [ViewComponent(Name = "CacheBustScript")]
    public class ScriptViewComponent : ViewComponent
    {
        private readonly ICacheBustService _cacheBustService;

        public ScriptViewComponent(ICacheBustService cacheBustService)
        {
            _cacheBustService = cacheBustService;
        }

        /// <summary>
        /// Any exception from the service, including the FileNotFoundException it throws for a
        /// missing file, leaves Exists false and Src empty, so the view can tell a missing script
        /// from a found one.
        /// </summary>
        public IViewComponentResult Invoke(string src, string type, bool defer, bool async, bool noModule, string? integrity)
        {
            var newSrc = string.Empty;
            bool exists = false;
            try 
            {
                // An empty src skips the service entirely, so Src stays empty and Exists stays
                // false.
                if (src != string.Empty)
                {
                    newSrc = _cacheBustService.FingerPrint(src);
                    exists = true;
                }
                
            }
            catch (FileNotFoundException)
            {
                exists = false;
            }
            catch (Exception)
            {
                exists = false;
            }

            var scriptViewModel = new ScriptViewModel
            {
                Exists = exists,
                Src = newSrc,
                Async = async,
                Defer = defer,
                Integrity = integrity,
                NoModule = noModule,
                FileType = type
            };

            return View("~/Views/Components/CacheBust/Script.cshtml", scriptViewModel);
        }

    }

    public class ScriptViewModel
    {
        public bool Exists { get; set; } = false;

        public string Src { get; set; }

        public string? FileType { get; set; }

        public bool  Async { get; set; }

        public bool  Defer { get; set; }

        public bool NoModule { get; set; }

        public string? Integrity { get; set; }

        /// <summary>
        /// Builds attributes in a fixed order: type, src, integrity, then the async, defer and
        /// nomodule flags, leaving out blank strings and false flags. For example, FileType
        /// "module", Src "/js/v-1/app.js" and Defer true give type="module" src="/js/v-1/app.js"
        /// defer.
        /// </summary>
        public string Attributes()
        {
            // <script src="some/script.js" type="text/javascript" async defer>



            var attributes = new List<string>();

            if (!string.IsNullOrWhiteSpace(FileType))
            {
                attributes.Add($"type=\"{FileType}\"");
            }

            if (!string.IsNullOrWhiteSpace(Src))
            {
                attributes.Add($"src=\"{Src}\"");
            }

            if (!string.IsNullOrWhiteSpace(Integrity))
            {
                attributes.Add($"integrity=\"{Integrity}\"");
            }

            if (Async)
            {
                attributes.Add("async");
            }

            if (Defer)
            {
                attributes.Add("defer");
            }

            if (NoModule)
            {
                attributes.Add("nomodule");
            }


            // With nothing set, the result is an empty string.
            return string.Join(' ', attributes);
        }


    }
}
