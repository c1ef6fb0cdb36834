/*
 * Registers a rewrite that strips the "v-" plus digits segment that path-mode fingerprinting
 * inserts, so requests reach the real file; later rules are skipped.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Rewrite;

namespace Solroren.CacheBust.Middleware
{
    public static class CacheBustMiddleware
    {
        public static IApplicationBuilder UseSolrorenCacheBustMiddleware(this IApplicationBuilder app)
        {
            // Rewrite middleware to remove cache path
            var options = new RewriteOptions()
                .AddRewrite(@"^(.*)(v-[0-9]+/)([\S]+)$", @"$1/$3", true);
            app.UseRewriter(options);
            return app;
        }
    }
}
