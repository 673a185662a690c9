/*
 * Parses an IGC flight either from lines already in memory or from a file path.
 */
namespace IgcReadCore
{
    public interface IIgcReader
    {
        IgcReadCore.Data.IgcFile ParseIgc(string[] igcLines);
        IgcReadCore.Data.IgcFile ParseIgc(string filePath);
    }
}
