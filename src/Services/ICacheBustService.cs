/*
 * Declares the single fingerprinting operation the view components depend on.
 */
namespace Solroren.CacheBust.Services
{
    public interface ICacheBustService
    {
        string FingerPrint(string rootRelativePath);
    }
}
