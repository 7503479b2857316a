/*
 * Holds an attachment's bytes, name and MIME type, settable only within the class, plus a
 * 3,000,000 size threshold.
 */
namespace Rennonex.Common.Reporting.Freshdesk
{
    public class FreshdeskAttachment
    {
        public const int AttachmentSizeThreshold = 3000000;

        public byte[] Content { get; private set; }

        public string Name { get; private set; }
        public string MimeType { get; private set; }
    }
}
