/*
 * Declares opening the folder that holds a file, to show it.
 */
namespace JaltaVan.Shared
{
    public interface IOpen
    {
        void OpenFolderToDisplayFile(string filePath);
    }
}
