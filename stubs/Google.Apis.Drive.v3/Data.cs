// Stand-in for Google.Apis.Drive.v3.Data: the Drive REST resources the project reads and sends, with the JSON names of the public REST reference; not Google's generated code.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Drive.v3.Data
{
    /// <summary>A Drive file or folder (files resource); a folder has MimeType application/vnd.google-apps.folder.</summary>
    public class File : IDirectResponseSchema
    {
        /// <summary>
        /// Only these fields are mapped; the generated class has many more.
        /// </summary>
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("name")]
        public virtual string Name { get; set; }

        [JsonProperty("description")]
        public virtual string Description { get; set; }

        [JsonProperty("mimeType")]
        public virtual string MimeType { get; set; }

        /// <summary>Ids of the folders the file is in.</summary>
        [JsonProperty("parents")]
        public virtual IList<string> Parents { get; set; }

        public virtual string ETag { get; set; }
    }

    /// <summary>One page of files.list.</summary>
    public class FileList : IDirectResponseSchema
    {
        [JsonProperty("files")]
        public virtual IList<File> Files { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }

        public virtual string ETag { get; set; }
    }
}
