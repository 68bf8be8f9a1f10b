// Stand-in for Google.Apis.Drive.v3 (DriveService, FilesResource): hand-written Drive REST requests on Google.Apis' BaseClientService, ClientServiceRequest and ResumableUpload; not Google's generated code.
using System.Collections.Generic;
using System.IO;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using File = Google.Apis.Drive.v3.Data.File;

namespace Google.Apis.Drive.v3
{
    /// <summary>
    /// The Drive API (www.googleapis.com/drive/v3). Google.Apis does the HTTP work: authentication through the
    /// initializer's HttpClientInitializer, URL building from the request parameters, JSON (Newtonsoft),
    /// retries, and GoogleApiException for error answers.
    /// </summary>
    public class DriveService : BaseClientService
    {
        public DriveService(BaseClientService.Initializer initializer) : base(initializer)
        {
            // Files is the only resource here; the generated DriveService also has About, Changes,
            // Permissions and others.
            Files = new FilesResource(this);
        }

        /// <summary>OAuth 2.0 scopes of the Drive API.</summary>
        public static class Scope
        {
            /// <summary>The files this app created or opened.</summary>
            public const string DriveFile = "https://www.googleapis.com/auth/drive.file";
        }

        public virtual FilesResource Files { get; }

        public override string Name
        {
            get { return "drive"; }
        }

        /// <summary>https://www.googleapis.com/drive/v3/, or the initializer's BaseUri when one is given.</summary>
        public override string BaseUri
        {
            get { return GetEffectiveUri(BaseUriOverride, "https://www.googleapis.com/drive/v3/"); }
        }

        public override string BasePath
        {
            get { return "drive/v3/"; }
        }

        public override IList<string> Features
        {
            get { return new string[0]; }
        }
    }

    /// <summary>
    /// A Drive request. Each request registers its parameters with the package, which puts them into the
    /// query string; "fields" selects the parts of the answer.
    /// </summary>
    public abstract class DriveRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected DriveRequest(IClientService service) : base(service)
        {
        }

        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        protected override void InitParameters()
        {
            base.InitParameters();
            // Only fields is registered; the generated base request also carries alt, key,
            // quotaUser, prettyPrint and similar.
            AddParameter("fields");
        }

        protected void AddParameter(string name)
        {
            RequestParameters.Add(name, new Parameter { Name = name, ParameterType = "query", IsRequired = false });
        }
    }

    /// <summary>files.*</summary>
    public class FilesResource
    {
        private readonly IClientService service;

        public FilesResource(IClientService service)
        {
            this.service = service;
        }

        /// <summary>GET drive/v3/files: one page of the files that match Q.</summary>
        public virtual ListRequest List()
        {
            return new ListRequest(service);
        }

        /// <summary>POST drive/v3/files: a file without content, e.g. a folder.</summary>
        public virtual CreateRequest Create(File body)
        {
            return new CreateRequest(service, body);
        }

        /// <summary>POST /upload/drive/v3/files?uploadType=resumable: a file with its content.</summary>
        public virtual CreateMediaUpload Create(File body, Stream stream, string contentType)
        {
            return new CreateMediaUpload(service, body, stream, contentType);
        }

        public class ListRequest : DriveRequest<Data.FileList>
        {
            public ListRequest(IClientService service) : base(service)
            {
                InitParameters();
            }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            /// <summary>A Drive search query, e.g. 'root' in parents.</summary>
            [RequestParameter("q", RequestParameterType.Query)]
            public virtual string Q { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            public override string MethodName
            {
                get { return "list"; }
            }

            public override string HttpMethod
            {
                get { return "GET"; }
            }

            public override string RestPath
            {
                get { return "files"; }
            }

            protected override void InitParameters()
            {
                base.InitParameters();
                // The generated ListRequest also has orderBy, spaces, corpora and the shared-drive
                // options, which this stub lacks.
                AddParameter("pageSize");
                AddParameter("q");
                AddParameter("pageToken");
            }
        }

        public class CreateRequest : DriveRequest<File>
        {
            private readonly File body;

            public CreateRequest(IClientService service, File body) : base(service)
            {
                this.body = body;
                InitParameters();
            }

            public override string MethodName
            {
                get { return "create"; }
            }

            public override string HttpMethod
            {
                get { return "POST"; }
            }

            public override string RestPath
            {
                get { return "files"; }
            }

            protected override object GetBody()
            {
                return body;
            }
        }

        /// <summary>
        /// The files.create media upload. The package's ResumableUpload opens the upload session with the
        /// file's metadata as JSON body, sends the stream, and parses the answer into ResponseBody.
        /// </summary>
        public class CreateMediaUpload : ResumableUpload<File, File>
        {
            public CreateMediaUpload(IClientService service, File body, Stream stream, string contentType)
                : base(service, "/upload/drive/v3/files", "POST", stream, contentType)
            {
                Body = body;
            }

            /// <summary>Whether the app handles shared drives (the older name of supportsAllDrives).</summary>
            [RequestParameter("supportsTeamDrives", RequestParameterType.Query)]
            public virtual bool? SupportsTeamDrives { get; set; }

            [RequestParameter("fields", RequestParameterType.Query)]
            public virtual string Fields { get; set; }
        }
    }
}
