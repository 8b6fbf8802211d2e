// Stand-in for the MimeTypeMapOfficial package, which no registry serves: only the member that
// Talmevio.Documents calls, handed on to the served MimeTypesMap package.
public static class MimeTypeMap
{
    public static string GetMimeType(string extension)
    {
        return HeyRed.Mime.MimeTypesMap.GetMimeType("file." + extension.TrimStart('.'));
    }
}
