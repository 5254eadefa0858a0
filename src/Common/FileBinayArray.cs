/*
 * Pairs a file path with that file's raw bytes.
 */
namespace Calleria.Tools.Common
{
    public class FileBinayArray
    {
        public string FileNameWithPath { get; set; }
        public byte[] FileBinary { get; set; }
    }
}
