// Stand-in for Aspose.Words.Loading (load options and the resource-loading callback): own code; not Aspose's code.
using System.Text;

namespace Aspose.Words.Loading
{
    public class LoadOptions
    {
        public Encoding Encoding { get; set; }

        public LoadFormat LoadFormat { get; set; }

        // Called for each image an HTML document references.
        public IResourceLoadingCallback ResourceLoadingCallback { get; set; }
    }

    public class HtmlLoadOptions : LoadOptions
    {
        public HtmlLoadOptions()
        {
            LoadFormat = LoadFormat.Html;
        }

        // The stand-in reads no Word fields, so this changes nothing.
        public bool PreserveIncludePictureField { get; set; }
    }

    public interface IResourceLoadingCallback
    {
        ResourceLoadingAction ResourceLoading(ResourceLoadingArgs args);
    }

    public enum ResourceLoadingAction
    {
        Default,
        Skip,
        UserProvided
    }

    public enum ResourceType
    {
        Image
    }

    public class ResourceLoadingArgs
    {
        internal byte[] Data;

        internal ResourceLoadingArgs(string originalUri)
        {
            OriginalUri = originalUri;
        }

        public ResourceType ResourceType
        {
            get { return ResourceType.Image; }
        }

        public string OriginalUri { get; }

        public void SetData(byte[] data)
        {
            Data = data;
        }
    }
}
