namespace Rennonex.Common.Reporting.OpenSupports
{
    /// <summary>OpenSupports Attachment</summary>
    public class OpenSupportsAttachment
    {
        /// <summary>Attachment threshold</summary>
        public const int AttachmentSizeThreshold = 1000000;

        /// <summary>Constructor</summary>
        /// <param name="name">File name</param>
        /// <param name="mimeType">MimeType</param>
        /// <param name="content">File content</param>
        public OpenSupportsAttachment(string name, string mimeType, byte[] content)
        {
            // Values are stored as given with no null or size check; the size threshold is not
            // applied here.
            Name = name;
            MimeType = mimeType;
            Content = content;
        }

        /// <summary>File content</summary>
        public byte[] Content { get; private set; }

        /// <summary>File Name</summary>
        public string Name { get; private set; }

        /// <summary> File MimeType</summary>
        public string MimeType { get; private set; }
    }
}
