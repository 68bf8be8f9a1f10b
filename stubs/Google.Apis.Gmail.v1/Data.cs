// Stand-in for Google.Apis.Gmail.v1.Data: the Gmail REST resources the project reads and sends, with the JSON names of the public REST reference; not Google's generated code.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>A Gmail label (users.labels resource).</summary>
    public class Label : IDirectResponseSchema
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("name")]
        public virtual string Name { get; set; }

        /// <summary>"show", "hide".</summary>
        [JsonProperty("messageListVisibility")]
        public virtual string MessageListVisibility { get; set; }

        /// <summary>"labelShow", "labelShowIfUnread", "labelHide".</summary>
        [JsonProperty("labelListVisibility")]
        public virtual string LabelListVisibility { get; set; }

        /// <summary>"system" or "user".</summary>
        [JsonProperty("type")]
        public virtual string Type { get; set; }

        [JsonProperty("messagesTotal")]
        public virtual int? MessagesTotal { get; set; }

        public virtual string ETag { get; set; }
    }

    /// <summary>A Gmail message (users.messages resource); Raw is the base64url RFC 822 text.</summary>
    public class Message : IDirectResponseSchema
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("labelIds")]
        public virtual IList<string> LabelIds { get; set; }

        [JsonProperty("raw")]
        public virtual string Raw { get; set; }

        public virtual string ETag { get; set; }
    }

    /// <summary>Answer of users.labels.list.</summary>
    public class ListLabelsResponse : IDirectResponseSchema
    {
        [JsonProperty("labels")]
        public virtual IList<Label> Labels { get; set; }

        public virtual string ETag { get; set; }
    }

    /// <summary>One page of users.messages.list (ids only).</summary>
    public class ListMessagesResponse : IDirectResponseSchema
    {
        [JsonProperty("messages")]
        public virtual IList<Message> Messages { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }

        public virtual string ETag { get; set; }
    }

    /// <summary>Answer of users.getProfile.</summary>
    public class Profile : IDirectResponseSchema
    {
        [JsonProperty("emailAddress")]
        public virtual string EmailAddress { get; set; }

        public virtual string ETag { get; set; }
    }

    /// <summary>A push-notification channel; the project only names it in a using alias.</summary>
    public class Channel
    {
    }
}
