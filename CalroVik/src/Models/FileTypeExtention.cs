/*
 * Maps a file path to a FileType by its lower-cased extension: .pdf gives Pdf, .jpg or .jpeg gives
 * Jpeg, .tif or .tiff gives Tiff, and anything else, including a path with no extension, gives
 * Unsupported.
 */
namespace CalroVik.Models
{
    public static class FileTypeExtention
    {
        /// <summary>
        /// パスからファイル種別を取得
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>ファイル種別</returns>
        public static FileType GetFileType(this string filePath)
        {
            System.String extension = System.IO.Path.GetExtension(filePath).ToLower();
            if (extension.Equals(".pdf"))
            {
                return FileType.Pdf;
            }
            else if (extension.Equals(".jpg") || extension.Equals(".jpeg"))
            {
                return FileType.Jpeg;
            }
            else if (extension.Equals(".tif") || extension.Equals(".tiff"))
            {
                return FileType.Tiff;
            }

            return FileType.Unsupported;
        }
    }
}
