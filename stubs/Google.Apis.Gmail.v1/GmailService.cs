// Stand-in for Google.Apis.Gmail.v1 (GmailService, UsersResource): hand-written Gmail REST requests on Google.Apis' BaseClientService, ClientServiceRequest and ResumableUpload; not Google's generated code.
using System.Collections.Generic;
using System.IO;
using Google.Apis.Discovery;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;

namespace Google.Apis.Gmail.v1
{
    /// <summary>
    /// The Gmail API (gmail.googleapis.com, v1). Google.Apis does the HTTP work: authentication through the
    /// initializer's HttpClientInitializer, URL building from the request parameters, JSON (Newtonsoft),
    /// retries, and GoogleApiException for error answers.
    /// </summary>
    public class GmailService : BaseClientService
    {
        public GmailService(BaseClientService.Initializer initializer) : base(initializer)
        {
            Users = new UsersResource(this);
        }

        /// <summary>OAuth 2.0 scopes of the Gmail API.</summary>
        public static class Scope
        {
            public const string GmailReadonly = "https://www.googleapis.com/auth/gmail.readonly";

            public const string GmailLabels = "https://www.googleapis.com/auth/gmail.labels";

            public const string GmailInsert = "https://www.googleapis.com/auth/gmail.insert";
        }

        public virtual UsersResource Users { get; }

        public override string Name
        {
            get { return "gmail"; }
        }

        /// <summary>https://gmail.googleapis.com/, or the initializer's BaseUri when one is given.</summary>
        public override string BaseUri
        {
            get { return GetEffectiveUri(BaseUriOverride, "https://gmail.googleapis.com/"); }
        }

        public override string BasePath
        {
            get { return ""; }
        }

        public override IList<string> Features
        {
            get { return new string[0]; }
        }
    }

    /// <summary>
    /// A Gmail request for one user ("me" is the signed-in account). Each request registers its parameters
    /// with the package, which puts path parameters into RestPath and the rest into the query string.
    /// </summary>
    public abstract class GmailUserRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected GmailUserRequest(IClientService service, string userId) : base(service)
        {
            UserId = userId;
        }

        [RequestParameter("userId", RequestParameterType.Path)]
        public virtual string UserId { get; private set; }

        /// <summary>
        /// Only userId is registered here. The generated Gmail requests also declare and register
        /// the standard query parameters (fields, quotaUser, prettyPrint, alt and others), which
        /// none of these requests can set or send.
        /// </summary>
        protected override void InitParameters()
        {
            base.InitParameters();
            AddParameter("userId", "path", true);
        }

        protected void AddParameter(string name, string type, bool required)
        {
            RequestParameters.Add(name, new Parameter { Name = name, ParameterType = type, IsRequired = required });
        }
    }

    /// <summary>users.* : the labels and messages of a mailbox, and its profile.</summary>
    public class UsersResource
    {
        private readonly IClientService service;

        public UsersResource(IClientService service)
        {
            this.service = service;
            Labels = new LabelsResource(service);
            Messages = new MessagesResource(service);
        }

        public virtual LabelsResource Labels { get; }

        public virtual MessagesResource Messages { get; }

        /// <summary>GET gmail/v1/users/{userId}/profile</summary>
        public virtual GetProfileRequest GetProfile(string userId)
        {
            return new GetProfileRequest(service, userId);
        }

        public class GetProfileRequest : GmailUserRequest<Profile>
        {
            public GetProfileRequest(IClientService service, string userId) : base(service, userId)
            {
                InitParameters();
            }

            public override string MethodName
            {
                get { return "getProfile"; }
            }

            public override string HttpMethod
            {
                get { return "GET"; }
            }

            public override string RestPath
            {
                get { return "gmail/v1/users/{userId}/profile"; }
            }
        }

        /// <summary>users.labels.*</summary>
        public class LabelsResource
        {
            private readonly IClientService service;

            public LabelsResource(IClientService service)
            {
                this.service = service;
            }

            /// <summary>GET gmail/v1/users/{userId}/labels</summary>
            public virtual ListRequest List(string userId)
            {
                return new ListRequest(service, userId);
            }

            /// <summary>GET gmail/v1/users/{userId}/labels/{id}: one label with its counts.</summary>
            public virtual GetRequest Get(string userId, string id)
            {
                return new GetRequest(service, userId, id);
            }

            /// <summary>POST gmail/v1/users/{userId}/labels with the label as body.</summary>
            public virtual CreateRequest Create(Label body, string userId)
            {
                return new CreateRequest(service, body, userId);
            }

            public class ListRequest : GmailUserRequest<ListLabelsResponse>
            {
                public ListRequest(IClientService service, string userId) : base(service, userId)
                {
                    InitParameters();
                }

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
                    get { return "gmail/v1/users/{userId}/labels"; }
                }
            }

            public class GetRequest : GmailUserRequest<Label>
            {
                public GetRequest(IClientService service, string userId, string id) : base(service, userId)
                {
                    Id = id;
                    InitParameters();
                }

                [RequestParameter("id", RequestParameterType.Path)]
                public virtual string Id { get; private set; }

                public override string MethodName
                {
                    get { return "get"; }
                }

                public override string HttpMethod
                {
                    get { return "GET"; }
                }

                public override string RestPath
                {
                    get { return "gmail/v1/users/{userId}/labels/{id}"; }
                }

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("id", "path", true);
                }
            }

            public class CreateRequest : GmailUserRequest<Label>
            {
                /// <summary>
                /// The label is kept in a private field set once by the constructor, whereas the
                /// generated CreateRequest exposes it as a settable Body property.
                /// </summary>
                private readonly Label body;

                public CreateRequest(IClientService service, Label body, string userId) : base(service, userId)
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
                    get { return "gmail/v1/users/{userId}/labels"; }
                }

                protected override object GetBody()
                {
                    return body;
                }
            }
        }

        /// <summary>users.messages.*</summary>
        public class MessagesResource
        {
            private readonly IClientService service;

            public MessagesResource(IClientService service)
            {
                this.service = service;
            }

            /// <summary>GET gmail/v1/users/{userId}/messages/{id}?format=...</summary>
            public virtual GetRequest Get(string userId, string id)
            {
                return new GetRequest(service, userId, id);
            }

            /// <summary>GET gmail/v1/users/{userId}/messages: one page of message ids.</summary>
            public virtual ListRequest List(string userId)
            {
                return new ListRequest(service, userId);
            }

            /// <summary>
            /// POST upload/gmail/v1/users/{userId}/messages?uploadType=resumable: puts an RFC 822 message into
            /// the mailbox (no sending), with the labels of <paramref name="body"/>.
            /// </summary>
            public virtual InsertMediaUpload Insert(Message body, string userId, Stream stream, string contentType)
            {
                return new InsertMediaUpload(service, body, userId, stream, contentType);
            }

            public class GetRequest : GmailUserRequest<Message>
            {
                public GetRequest(IClientService service, string userId, string id) : base(service, userId)
                {
                    Id = id;
                    InitParameters();
                }

                /// <summary>Values of the format parameter.</summary>
                public enum FormatEnum
                {
                    /// <summary>The whole message, base64url, in Message.Raw.</summary>
                    [StringValue("raw")]
                    Raw,

                    /// <summary>Ids, labels and headers only.</summary>
                    [StringValue("metadata")]
                    Metadata,
                }

                [RequestParameter("id", RequestParameterType.Path)]
                public virtual string Id { get; private set; }

                /// <summary>
                /// FormatEnum here offers only Raw and Metadata, while the generated one also has
                /// Minimal and Full. This stub also has no metadataHeaders parameter, so a Metadata
                /// request cannot name the headers it wants.
                /// </summary>
                [RequestParameter("format", RequestParameterType.Query)]
                public virtual FormatEnum? Format { get; set; }

                public override string MethodName
                {
                    get { return "get"; }
                }

                public override string HttpMethod
                {
                    get { return "GET"; }
                }

                public override string RestPath
                {
                    get { return "gmail/v1/users/{userId}/messages/{id}"; }
                }

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("id", "path", true);
                    AddParameter("format", "query", false);
                }
            }

            public class ListRequest : GmailUserRequest<ListMessagesResponse>
            {
                public ListRequest(IClientService service, string userId) : base(service, userId)
                {
                    InitParameters();
                }

                /// <summary>Only messages carrying all these labels (one labelIds= per value).</summary>
                [RequestParameter("labelIds", RequestParameterType.Query)]
                public virtual Repeatable<string> LabelIds { get; set; }

                [RequestParameter("maxResults", RequestParameterType.Query)]
                public virtual long? MaxResults { get; set; }

                [RequestParameter("includeSpamTrash", RequestParameterType.Query)]
                public virtual bool? IncludeSpamTrash { get; set; }

                [RequestParameter("pageToken", RequestParameterType.Query)]
                public virtual string PageToken { get; set; }

                /// <summary>A Gmail search query, as typed in the Gmail search box.</summary>
                [RequestParameter("q", RequestParameterType.Query)]
                public virtual string Q { get; set; }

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
                    get { return "gmail/v1/users/{userId}/messages"; }
                }

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("labelIds", "query", false);
                    AddParameter("maxResults", "query", false);
                    AddParameter("includeSpamTrash", "query", false);
                    AddParameter("pageToken", "query", false);
                    AddParameter("q", "query", false);
                }
            }

            /// <summary>
            /// The messages.insert media upload. The package's ResumableUpload opens the upload session with
            /// the message's metadata as JSON body, sends the stream, and parses the answer into ResponseBody.
            /// </summary>
            public class InsertMediaUpload : ResumableUpload<Message, Message>
            {
                public InsertMediaUpload(IClientService service, Message body, string userId, Stream stream, string contentType)
                    : base(service, "/upload/gmail/v1/users/{userId}/messages", "POST", stream, contentType)
                {
                    UserId = userId;
                    Body = body;
                }

                /// <summary>Values of the internalDateSource parameter.</summary>
                public enum InternalDateSourceEnum
                {
                    /// <summary>The message's internal date is taken from its Date header.</summary>
                    [StringValue("dateHeader")]
                    DateHeader,
                }

                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                /// <summary>
                /// Only dateHeader is defined here; the generated enum also has receivedTime, which
                /// Gmail uses when the parameter is left out. The generated upload also takes a
                /// deleted parameter, which this class lacks.
                /// </summary>
                [RequestParameter("internalDateSource", RequestParameterType.Query)]
                public virtual InternalDateSourceEnum? InternalDateSource { get; set; }
            }
        }
    }
}
