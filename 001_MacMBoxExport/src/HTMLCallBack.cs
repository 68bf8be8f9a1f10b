/*
 * Aspose.Words calls this while loading HTML to decide how each external resource is fetched.
 * Images are handled here: with ConstantsDll.bPDFFlag1 off they are skipped. With it on, inline
 * data URIs go to Aspose's own loading, absolute http/https images are downloaded here and
 * supplied as bytes, and any other image address is skipped.
 */
using Aspose.Words.Loading;
using System;
using System.Net;

namespace MacMBoxExport
{
    public class HTMLCallBack : IResourceLoadingCallback
    {
        public HTMLCallBack()
        {
        }

        public ResourceLoadingAction ResourceLoading(ResourceLoadingArgs args)
        {
            try
            {
                if (args.ResourceType == ResourceType.Image)
                {
                    if (ConstantsDll.bPDFFlag1)
                    {
                        Uri uri;
                        // Relative or malformed image addresses are skipped rather than resolved.
                        if (!Uri.TryCreate(args.OriginalUri, UriKind.Absolute, out uri))
                        {
                            return ResourceLoadingAction.Skip;
                        }
                        if (string.Equals(uri.Scheme, "data", StringComparison.OrdinalIgnoreCase))
                        {
                            return ResourceLoadingAction.Default;
                        }
                        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                        {
                            return ResourceLoadingAction.Skip;
                        }
                        using (WebClient client = new WebClient())
                        {
                            // Downloads synchronously; the bytes handed to SetData are what Aspose
                            // embeds.
                            args.SetData(client.DownloadData(uri));
                        }
                        return ResourceLoadingAction.UserProvided;
                    }
                    else
                    {
                        return ResourceLoadingAction.Skip;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed download is logged and then falls through to Default, so Aspose makes
                // its own attempt at that image.
                string strErrorlog = string.Format("An Error occurred. Error is: {0}.", ex);
                bool bErrorFlag = LogDll.WriteErrorLog(ConstantsDll.ERRORSTR + strErrorlog + Environment.NewLine);
            }
            // Non-image resources such as stylesheets always reach here and are loaded by Aspose
            // as usual.
            return ResourceLoadingAction.Default;
        }
    }
}
