// Stand-in for HeyRed.Mime (MimeTypesMap): own code over MimeKit's MimeTypes; not HeyRed's code.
namespace HeyRed.Mime
{
    public static class MimeTypesMap
    {
        /// <summary>The MIME type of a file name or path by its extension; application/octet-stream when unknown.</summary>
        public static string GetMimeType(string fileName)
        {
            return MimeKit.MimeTypes.GetMimeType(fileName);
        }
    }
}
