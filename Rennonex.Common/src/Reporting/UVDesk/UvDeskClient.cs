using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Rennonex.Common.Reporting.Common;

namespace Rennonex.Common.Reporting.UVDesk
{
    public enum UvDeskTicketTypes
    {
        /// <summary>
        /// Sent as its number, "1", in the type form field.
        /// </summary>
        AutomatedBugReport = 1
    }

    public enum UvDeskPriorities
    {
    }

    public enum UvDeskAgents
    {
    }

    /// <summary>Creates UVDesk tickets through its REST API (POST api/v1/ticket, multipart form).</summary>
    public class UvDeskClient
    {
        /// <summary>The helpdesk address, from the "UvDeskUrl" app setting.</summary>
        public static string BaseAddress { get; set; } = ConfigurationManager.AppSettings["UvDeskUrl"] ?? "http://127.0.0.1:8765/uvdesk";

        /// <summary>
        /// From fills both the from and actAsEmail fields. Unset string properties go to the poster
        /// as null.
        /// </summary>
        public void PostTicket(UvDeskTicket ticket)
        {
            var fields = new Dictionary<string, string>
            {
                [UvDeskTicket.Fields.ActAsType] = "customer",
                [UvDeskTicket.Fields.ActAsEmail] = ticket.From,
                [UvDeskTicket.Fields.From] = ticket.From,
                [UvDeskTicket.Fields.Name] = ticket.Name,
                [UvDeskTicket.Fields.Subject] = ticket.Subject,
                [UvDeskTicket.Fields.Message] = ticket.Message,
                [UvDeskTicket.Fields.TicketType] = ((int)ticket.Type).ToString()
            };
            // A null attachment list sends no files. Each file is posted under the repeated
            // attachments[] field.
            var files = (ticket.Attachments ?? new List<UvDeskAttachment>()).Select(a => (UvDeskTicket.Fields.Attachments, a.Name, a.MimeType, a.Content));
            MultipartPoster.Post(BaseAddress + "/api/v1/ticket", fields, files);
        }
    }
}
