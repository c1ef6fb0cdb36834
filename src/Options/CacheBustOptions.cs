namespace Solroren.CacheBust.Options
{
    /// <summary>
    /// Bound from the "Solroren.CacheBust" configuration section; Mode is compared
    /// case-sensitively.
    /// </summary>
    public class CacheBustOptions
    {
        public const string SectionName = "Solroren.CacheBust";

        public bool Enabled { get; set; } = true;

        public string Mode { get; set; } = "path";
    }
}
