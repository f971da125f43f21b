/*
 * Holds one upload item: a file's name and its raw bytes.
 */
namespace TelvaRio.Droid.BLL
{
    public class FileUploadInfo
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }
}
