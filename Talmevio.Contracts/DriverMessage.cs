/*
 * Driver result and message codes with implicit values starting at None as 0, so inserting a
 * member shifts every later value.
 */
namespace Talmevio.Contracts
{
    // ReSharper disable once InconsistentNaming
    public enum DriverMessage
    {
        None,
        GeneralError,
        NoFileToUpload,
        UnableToExtractArchive,
        InfFileNotFound,
        InfSourceFilesNotFound,
        Only64BitDriversSupported,
        DriverAlreadyExists,
        ParseError,
        DriverIsUsed,
        DriverUploadedSuccessfully,
        DriverDeletedSuccessfully,
        ArchiveExtractionHelpText,
        PpdFileNotFound
    }
}
