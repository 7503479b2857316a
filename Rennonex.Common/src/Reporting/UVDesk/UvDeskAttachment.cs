// ReSharper disable once CheckNamespace

namespace Rennonex.Common.Reporting.UVDesk
{
    /// <summary>
    /// Represents a ticket attachment.
    /// </summary>
    public class UvDeskAttachment
    {
        /// <summary>
        /// The attachment size threshold in bytes.
        /// </summary>
        public const int AttachmentSizeThreshold = 1000000;

        public UvDeskAttachment(string name, string mimeType, byte[] content)
        {
            Name = name;
            MimeType = mimeType;
            Content = content;
        }

        /// <summary>
        /// The byte content sent with the ticket. SendException caps it at AttachmentSizeThreshold.
        /// </summary>
        public byte[] Content { get; private set; }
        public string Name { get; private set; }
        public string MimeType { get; private set; }
    }
}
