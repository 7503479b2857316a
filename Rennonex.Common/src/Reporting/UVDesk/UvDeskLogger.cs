using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using Rennonex.Debug;
using static Rennonex.Debug.Log;
using Debug = System.Diagnostics.Debug;

namespace Rennonex.Common.Reporting.UVDesk
{
    public class UvDeskLogger
    {
        /// <summary>
        /// Defaults to the enum's zero value until SetLogLevel is called; HasFlag of a level with a
        /// nonzero value is then false, so no automatic tickets are posted.
        /// </summary>
        private LogLevel _logLevel;
        private readonly UvDeskClient _uvDesk;
        private readonly string _appVersion;

        private static UvDeskLogger _instance;
        /// <summary>
        /// Shared by every ticket built until it is replaced or cleared, so set it just before
        /// logging and clear it afterwards to keep an old screenshot off unrelated reports.
        /// </summary>
        private UvDeskAttachment _attachment;

        public UvDeskLogger(string appVersion)
        {
            _uvDesk = new UvDeskClient();
            _appVersion = appVersion;
        }

        /// <summary>
        /// Not created on demand; callers must assign an instance before use, and a read before
        /// then returns null.
        /// </summary>
        public static UvDeskLogger Instance
        {
            get => _instance;
            set => _instance = value;
        }

        /// <summary>
        /// Screenshot attachment
        /// </summary>
        public UvDeskAttachment Attachment
        {
            get => _attachment;
            set => _attachment = value;
        }

        private bool HasLogLevel(LogLevel logLevel)
        {
            // HasFlag needs every bit of the given level to be set in _logLevel, so the stored
            // value acts as a set of enabled levels, not as a threshold compared by order.
            return _logLevel.HasFlag(logLevel);
        }

        /// <summary>
        /// Set minimum log level for sending messages as ticket creation request
        /// </summary>
        /// <param name="logLevel"></param>
        public void SetLogLevel(LogLevel logLevel)
        {
            // Replaces the whole set of enabled levels; pass combined flags to enable more than
            // one level.
            _logLevel = logLevel;
        }

        /// <summary>
        /// Trace level, send speculative bug report that can be disabled on release
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Trace(string message, Exception exception = null)
        {
            if (HasLogLevel(LogLevel.Trace))
            {
                var ticket = CreateTicket(message, exception);
                // Every level, and the manual Send, uses the same ticket type, so the level is not
                // recorded on the ticket itself.
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                _uvDesk.PostTicket(ticket);
            }
        }

        /// <summary>
        /// Debug level
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Debug(string message, Exception exception = null)
        {

        }

        /// <summary>
        /// Debug level
        /// </summary>
        /// <param name="exception"></param>
        public void Debug(Exception exception)
        {

        }

        /// <summary>
        /// Info level, intentional information created by the developer
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Info(string message, Exception exception = null)
        {
            if (HasLogLevel(LogLevel.Information))
            {
                var ticket = CreateTicket(message, exception);
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                _uvDesk.PostTicket(ticket);
            }
        }

        /// <summary>
        /// Warning level.  May or may not include an exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Warning(string message, Exception exception = null)
        {
            if (HasLogLevel(LogLevel.Warning))
            {
                var ticket = CreateTicket(message, exception);
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                _uvDesk.PostTicket(ticket);
            }
        }

        /// <summary>
        /// Warning level, may or may not require an error message description
        /// </summary>
        /// <param name="exception"></param>
        public void Warning(Exception exception)
        {
            if (HasLogLevel(LogLevel.Warning))
            {
                var ticket = CreateTicket(exception);
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                _uvDesk.PostTicket(ticket);
            }
        }

        /// <summary>
        /// Error level
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Error(string message, Exception exception = null)
        {
            if (HasLogLevel(LogLevel.Error))
            {
                var ticket = CreateTicket(message, exception);
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                _uvDesk.PostTicket(ticket);
            }
        }

        /// <summary>
        /// Error level, should always contain an exception description
        /// </summary>
        /// <param name="exception"></param>
        public void Error(Exception exception)
        {
            if (HasLogLevel(LogLevel.Error))
            {
                var ticket = CreateTicket(exception);
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                _uvDesk.PostTicket(ticket);
            }
        }

        /// <summary>
        /// Fatal level, should always contain a message and exception description
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Fatal(string message, Exception exception = null)
        {
            if (HasLogLevel(LogLevel.Fatal))
            {
                var ticket = CreateTicket(message, exception);
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                _uvDesk.PostTicket(ticket);
            }
        }

        /// <summary>
        /// Fatal level, should always contain an exception description
        /// </summary>
        /// <param name="exception"></param>
        public void Fatal(Exception exception)
        {
            if (HasLogLevel(LogLevel.Fatal))
            {
                var ticket = CreateTicket(exception);
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                _uvDesk.PostTicket(ticket);
            }
        }

        /// <summary>
        /// Send manual bug report with subject and description of issue
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="description"></param>
        public void Send(string subject, string description)
        {
            // Manual reports skip the level check, so they are posted whatever level is set.
            var ticket = CreateTicket(subject);
            // Overwrites any message CreateTicket set; with no exception passed it set none, so
            // only the description is sent.
            ticket.Message = description;
            ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
            _uvDesk.PostTicket(ticket);
        }

        /// <summary>
        /// Uses the exception text as the subject, so this overload needs a non-null exception; a
        /// null one fails on exception.Message.
        /// </summary>
        private UvDeskTicket CreateTicket(Exception exception)
        {
            var ticket = new UvDeskTicket
            {
                Subject = exception.Message + " - v" + _appVersion + "()",
                Message = Log.FormatException(exception),
                Attachments = new List<UvDeskAttachment>()
            };
            ticket.Type = UvDeskTicketTypes.AutomatedBugReport;

            // The screenshot is optional; when Attachment is null the list stays empty rather than
            // null.
            if (_attachment != null)
                ticket.Attachments.Add(_attachment);

            return ticket;
        }

        /// <summary>
        /// Without an exception the ticket Message is left unset, so the ticket carries only the
        /// subject, plus the screenshot when one is set.
        /// </summary>
        private UvDeskTicket CreateTicket(string message, Exception exception = null)
        {
            // Both branches build the same ticket; the only difference is whether the current
            // screenshot is attached.
            if (_attachment != null)
            {
                var ticket = new UvDeskTicket
                {
                    Subject = message,
                    Attachments = new List<UvDeskAttachment>()
                };
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;
                // The attachment is added by reference, so a later change to Attachment does not
                // affect tickets already built but a change to the same object does.
                ticket.Attachments.Add(_attachment);

                if (exception != null)
                {
                    ticket.Message = Log.FormatException(exception);
                }
                return ticket;
            }

            else
            {
                var ticket = new UvDeskTicket
                {
                    Subject = message,
                    Attachments = new List<UvDeskAttachment>()
                };
                ticket.Type = UvDeskTicketTypes.AutomatedBugReport;

                if (exception != null)
                {
                    ticket.Message = Log.FormatException(exception);
                }
                return ticket;
            }
        }


    }
}
