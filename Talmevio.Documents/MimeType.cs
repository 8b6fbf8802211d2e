/*
 * Exposes MIME type strings looked up by extension through MimeTypeMap; each property repeats the
 * lookup on every read.
 */
namespace Talmevio.Documents
{
    public class MimeType
    {
        public static string Pdf => MimeTypeMap.GetMimeType("pdf");        
        
        public static string Jfif => MimeTypeMap.GetMimeType("jfif");  
        
        public static string Pcl => MimeTypeMap.GetMimeType("pcl");
        
        public static string Txt => MimeTypeMap.GetMimeType("txt");
    }
}
