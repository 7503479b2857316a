using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using Rennonex.Common.Reporting.Common;

namespace Rennonex.Common.Reporting.Freshdesk
{
    public enum TypeOfProblem
    {
        /// <summary>
        /// These Description texts are sent as cf_type_of_problem, so they must match the values
        /// the helpdesk field accepts.
        /// </summary>
        [Description("General technical problem")] GeneralTechnicalProblem,
        [Description("Download errors")] DownloadErrors,
        [Description("Conversion issues")] ConversionIssues,
        [Description("Unhandled exception")] UnhandledException
    }

    public enum TicketStatus
    {
        /// <summary>
        /// Sent as the number 5 in the status field.
        /// </summary>
        Closed = 5
    }

    public static class EnumExtensions
    {
        /// <summary>The Description text of an enum value, or its name when it has none.</summary>
        public static string GetStringValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            // An undefined value such as (TypeOfProblem)7 has no field, so GetField returns null
            // and "7" is returned.
            return (field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute)?.Description ?? value.ToString();
        }
    }

    public class FreshdeskTicket
    {
        public string UserEmail { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public List<FreshdeskAttachment> Attachments { get; set; }
        public string AppVersion { get; set; }
        public TypeOfProblem TypeOfProblem { get; set; }
        public long ResponderId { get; set; }
        public TicketStatus Status { get; set; }
        /// <summary>
        /// GroupId is ulong while ResponderId is long; both are sent as decimal text.
        /// </summary>
        public ulong GroupId { get; set; }
    }

    /// <summary>Creates Freshdesk tickets through its v2 API (POST api/v2/tickets, multipart form, API key as basic auth user).</summary>
    public class FreshdeskClient
    {
        private readonly string _apiKey;
        private readonly string _apiUrl;

        public FreshdeskClient(string apiKey, string apiUrl)
        {
            _apiKey = apiKey;
            _apiUrl = apiUrl;
        }

        public void PostTicket(FreshdeskTicket ticket)
        {
            var fields = new Dictionary<string, string>
            {
                ["email"] = ticket.UserEmail,
                ["subject"] = ticket.Subject,
                ["description"] = ticket.Description,
                ["status"] = ((int)ticket.Status).ToString(),
                ["responder_id"] = ticket.ResponderId.ToString(),
                ["group_id"] = ticket.GroupId.ToString(),
                ["custom_fields[cf_app_version]"] = ticket.AppVersion,
                ["custom_fields[cf_type_of_problem]"] = ticket.TypeOfProblem.GetStringValue()
            };
            // A null Attachments list sends no files.
            var files = (ticket.Attachments ?? new List<FreshdeskAttachment>()).Select(a => ("attachments[]", a.Name, a.MimeType, a.Content));
            // The password half of the credential is the fixed "X"; only the key identifies the
            // caller.
            var authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_apiKey + ":X")));
            // The base URL gives the same endpoint with or without a trailing slash.
            MultipartPoster.Post(_apiUrl.TrimEnd('/') + "/api/v2/tickets", fields, files, authorization);
        }
    }
}
