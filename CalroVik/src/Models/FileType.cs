/*
 * File kinds the program tells apart; Unsupported is zero, the default value.
 */
namespace CalroVik.Models
{
    public enum FileType
    {
        Unsupported = 0,
        Pdf = 1,
        Jpeg = 2,
        Tiff = 3
    }
}
