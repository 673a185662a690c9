/*
 * Holds a file's full path, folder and file name as three separate strings.
 */
namespace IgcReadCore.Data
{
    public class IgcFilePathData
    {
        public string FullPath { get; set; }

        public string FolderPath { get; set; }
        public string FileName { get; set; }
    }
}
