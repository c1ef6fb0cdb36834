/*
 * Turns a web-root-relative file path into a cache-busting URL stamped with the file's last write
 * time in ticks, using options bound once from configuration in the constructor. FingerPrint
 * returns the path unchanged when disabled and otherwise checks a lock-guarded dictionary keyed by
 * the input path. On a miss it resolves the file under the web root, throws FileNotFoundException
 * if the file is absent, then builds a path-mode or query-mode URL. Entries are never removed, so
 * a stored stamp stays as first computed for the life of the instance.
 */
using Solroren.CacheBust.Options;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Solroren.CacheBust.Services
{
    public class CacheBustService : ICacheBustService
    {
        private const string FileNotFoundTemplate = "File not found '{0}'";

        /// <summary>
        /// Maps the exact input path, query included, to its finished URL; every access locks on
        /// this dictionary.
        /// </summary>
        private readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        private readonly IWebHostEnvironment _environment;
        private readonly CacheBustOptions _cacheBustOptions;

        public CacheBustService(IWebHostEnvironment environment, IConfiguration configuration) 
        {
            _environment = environment;
            _cacheBustOptions = new CacheBustOptions();
            configuration
                .GetSection(CacheBustOptions.SectionName)
                .Bind(_cacheBustOptions);

        }

        private void Add(string key, object value)
        {
            lock (cache)
            {
                cache[key] = value;
            }
        }

        private object GetOrNull(string key)
        {
            lock (cache)
            {
                if (cache.TryGetValue(key, out var value))
                {
                    return value;
                }
                return null;
            }
        }

        private object GetOrAdd(string key, Func<object> factory)
        {
            lock (cache)
            {
                var value = GetOrNull(key);
                if (value != null)
                {
                    return value;
                }
                value = factory();
                Add(key, value);
                return value;
            }
        }

        public string FingerPrint(string rootRelativePath)
        {

            if (!_cacheBustOptions.Enabled)
            {
                return rootRelativePath;
            }

            var key = rootRelativePath;

            var cached = (string)GetOrNull(key);
            if (cached != null)
            {
                return cached;
            }

            var fileFullname = string.Empty;
            var baseDirectory = _environment.WebRootPath;


            // A leading slash is dropped because Path.Combine would return the second argument
            // alone if it were rooted. A query string is not part of the file name.
            if (rootRelativePath.StartsWith("/"))
            {
                fileFullname = Path.Combine(baseDirectory, rootRelativePath.Split('?')[0].Substring(1));
            }
            else
            {
                fileFullname = Path.Combine(baseDirectory, rootRelativePath.Split('?')[0]);
            }

            if (!File.Exists(fileFullname))
            {
                throw new FileNotFoundException(string.Format(FileNotFoundTemplate, rootRelativePath), fileFullname);
            }

            var lastWriteTime = File.GetLastWriteTime(fileFullname);

            if (_cacheBustOptions.Mode == "path")
            {
                // A slash past the first character marks a folder part, and the stamp goes in
                // front of the last slash, e.g. "/css/site.css" (i = 4) becomes
                // "/css/v-{ticks}/site.css".
                int i = rootRelativePath.LastIndexOf('/');
                if (i > 0)
                {
                    return rootRelativePath.Insert(i, $"/v-{lastWriteTime.Ticks}");
                }
                else
                { 
                    // With no folder part, the stamp becomes the first segment, e.g. "site.css"
                    // and "/site.css" both become "/v-{ticks}/site.css".
                    cached = $"/v-{lastWriteTime.Ticks}/{rootRelativePath.TrimStart('/')}";
                }
            }

            if (_cacheBustOptions.Mode == "query")
            {
                cached = rootRelativePath;
                // An existing query string gets the version appended with &, e.g. "/js/app.js?x=1"
                // becomes "/js/app.js?x=1&v={ticks}"; otherwise ?v= starts one.
                if (cached.Contains("?"))
                {
                    cached += "&v=";
                }
                else
                {
                    cached += "?v=";
                }
                cached += lastWriteTime.Ticks.ToString();
            }

            // A Mode other than the exact strings "path" or "query" leaves the path unstamped, and
            // that unchanged path is cached.
            if (cached == null)
            {
                cached = rootRelativePath;
            }
            Add(key, cached);
            return cached;
        }

    }
}
