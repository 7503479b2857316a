using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Rennonex.Common.Reporting.Common;

namespace Rennonex.Common.Reporting.UVDesk
{
    /// <summary>UVDesk Ticket.</summary>
    public class UvDeskTicket
    {
        /// <summary>
        /// Set of well-known field names used in UvDeskTicket.
        /// </summary>
        internal class Fields
        {
            /// <summary>
            /// These strings are the wire field names the ticket is sent under, so renaming a value
            /// changes what the receiving side sees; only the C# identifiers are free to change.
            /// </summary>
            public const string Message = "message";
            public const string Subject = "subject";
            public const string ActAsType = "actAsType";
            public const string ActAsEmail = "actAsEmail";
            // ReSharper disable InconsistentNaming
            public const string TicketType = "type";
            // ReSharper restore InconsistentNaming
            public const string Name = "name";
            public const string From = "from";
            public const string Agent = "agent";
            public const string Group = "group";
            public const string Priority = "priority";
            public const string Label = "label";
            public const string Version = "version";
            /// <summary>
            /// The trailing brackets mark a repeated form field, one entry per attached file.
            /// </summary>
            public const string Attachments = "attachments[]";
        }

        /// <summary>
        /// Email address of the customer (which is enough to create a ticket for
        /// the customer).
        /// </summary>

        [Validate(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$", "It is necessary to provide a valid email")]
        public string From { get; set; }

        /// <summary>Name of the customer.</summary>

        public string Name { get; set; }

        /// <summary>Subject of the ticket.</summary>

        public string Subject { get; set; }

        /// <summary>Message of the ticket.</summary>

        public string Message { get; set; }

        /// <summary>Type of the ticket.</summary>

        public UvDeskTicketTypes Type { get; set; }

        /// <summary>Priority of the ticket.</summary>

        public UvDeskPriorities Priority { get; set; }

        /// <summary>Agent associated to the ticket</summary>

        public UvDeskAgents Agent { get; set; }

        /// <summary>Attachments of the ticket.</summary>
        public List<UvDeskAttachment> Attachments { get; set; }

        /// <summary>
        /// Validation Ticket
        /// </summary>
        /// <param name="failures">Failures messages</param>
        /// <returns>Is valid</returns>
        public bool Validate(out string[] failures)
        {
            var valid = true;
            var fails = new List<string>();
            // Only string properties can carry Validate here: the value is cast to string, so the
            // attribute on another type throws. A null value is checked as an empty string, so a
            // required pattern fails on null.
            foreach (var item in GetType().GetProperties().SelectMany(propertyInfo => propertyInfo.GetCustomAttributes(typeof(Validate), false).Cast<Validate>(), (propertyInfo, validate) => new { propertyInfo, validate }).Where(e => !e.validate.Expression.IsMatch((string)e.propertyInfo.GetValue(this, null) ?? string.Empty)).Select(e => e.validate))
            {
                // Any mismatch makes the ticket invalid even when the attribute gives no failure
                // text.
                valid = false;
                // An empty failure message still counts as a failure but adds nothing to the list,
                // so failures can be empty while the result is false.
                if (string.IsNullOrEmpty(item.Failure)) continue;
                fails.Add(item.Failure);
            }
            // The array is always set, empty when every pattern matched.
            failures = fails.ToArray();
            return valid;
        }
    }
}
