/*
 * Declares a check for whether a file exists, for callers.
 */
namespace JaltaVan.Shared
{
    public interface IIOHelper
    {
        bool FileExists(string file);
    }
}
