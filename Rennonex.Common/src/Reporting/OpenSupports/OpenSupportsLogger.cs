using System;

using Rennonex.Debug;
using Rennonex.Reporting.OpenSupports;

namespace Rennonex.Common.Reporting.OpenSupports
{
    /// <summary>
    /// Logger class designed to integrate OpenSupports and send instant tickets.
    /// </summary>
    public class OpenSupportsLogger
    {
        /// <summary>
        /// The log level.
        /// </summary>
        private Debug.LogLevel _logLevel;
        
        /// <summary>
        /// Provides access to the OpenSupports client.
        /// </summary>
        private readonly OpenSupportsClient _openSupports;
        
        /// <summary>
        /// The Application Version.
        /// </summary>
        private readonly string _appVersion;
        
        /// <summary>
        /// Gets or sets the current instance.
        /// </summary>
        public static OpenSupportsLogger Instance { get; set; }

        public OpenSupportsLogger(string appVersion)
        {
            _openSupports = new OpenSupportsClient();
            _appVersion = appVersion;
        }
        
        /// <summary>
        /// Gets or sets the attachment.
        /// </summary>
        public OpenSupportsAttachment Attachment { get; set; }
        
        /// <summary>
        /// Indicates whether this instance has the specified Log Level.
        /// </summary>
        private bool HasLogLevel(LogLevel logLevel) => _logLevel.HasFlag(logLevel);

        /// <summary>
        /// Sets the log level in which log messages are desired.
        /// </summary>
        public void SetLogLevel(LogLevel logLevel) => _logLevel = logLevel;

        /// <summary>
        /// Sends the specified trace message to OpenSupports.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Trace(string message, Exception exception = null)
        {
            OpenSupportsTicket ticket;
            // Each method checks its own flag, so a configured level that combines several flags
            // enables each matching method separately. The check runs before any ticket is built,
            // so disabled levels cost nothing.
            if (!HasLogLevel(LogLevel.Trace)) return;

            // When exception is null, the ticket's Content stays unset and only the message
            // reaches the help desk as the title.
            ticket = CreateTicket(message, exception);

            // CreateTicket already assigns this department, so the value posted is the same
            // whether or not this line runs.
            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            _openSupports.PostTicket(ticket);
        }

        /// <summary>
        /// Accepts the specified debug message; nothing is sent.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Debug(string message, Exception exception = null)
        { }

        /// <summary>
        /// Accepts the specified exception; nothing is sent.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void Debug(Exception exception)
        { }

        /// <summary>
        /// Sends the specified information message to OpenSupports.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Info(string message, Exception exception = null)
        {
            OpenSupportsTicket ticket;
            // Info is governed by the Information flag; the method name and the flag name differ.
            if (!HasLogLevel(LogLevel.Information)) return;

            ticket = CreateTicket(message, exception);

            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            _openSupports.PostTicket(ticket);
        }

        /// <summary>
        /// Sends the specified warning message to OpenSupports.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Warning(string message, Exception exception = null)
        {
            OpenSupportsTicket ticket;
            if (!HasLogLevel(LogLevel.Warning))
                return;
            
            ticket = CreateTicket(message, exception);

            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            _openSupports.PostTicket(ticket);
        }

        /// <summary>
        /// Logs the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void Warning(Exception exception)
        {
            OpenSupportsTicket ticket;
            if (!HasLogLevel(LogLevel.Warning))
                return;
            
            // This overload reads exception.Message straight away, so passing null throws a
            // NullReferenceException instead of sending a message-only ticket.
            ticket = CreateTicket(exception);
            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            _openSupports.PostTicket(ticket);
        }

        /// <summary>
        /// Sends the specified error message to OpenSupports.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Error(string message, Exception exception = null)
        {
            OpenSupportsTicket ticket;
            if (!HasLogLevel(LogLevel.Error))
                return;

            ticket = CreateTicket(message, exception);
            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            _openSupports.PostTicket(ticket);
        }

        /// <summary>
        /// Logs the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void Error(Exception exception)
        {
            OpenSupportsTicket ticket;
            if (!HasLogLevel(LogLevel.Error))
                return;

            ticket = CreateTicket(exception);
            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            _openSupports.PostTicket(ticket);
        }
        
        /// <summary>
        /// Sends the specified critical message to OpenSupports.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Fatal(string message, Exception exception = null)
        {
            OpenSupportsTicket ticket;
            if (!HasLogLevel(LogLevel.Fatal))
                return;

            ticket = CreateTicket(message, exception);
            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            _openSupports.PostTicket(ticket);
        }

        /// <summary>
        /// Logs the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void Fatal(Exception exception)
        {
            OpenSupportsTicket ticket;
            if (!HasLogLevel(LogLevel.Fatal))
                return;

            ticket = CreateTicket(exception);
            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            _openSupports.PostTicket(ticket);
        }

        /// <summary>
        /// Sends the specified information message to OpenSupports.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="description">The description.</param>
        public void Send(string subject, string description)
        {
            // Send never checks the log level, so it always posts regardless of SetLogLevel.
            var ticket = CreateTicket(subject);
            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            // This must come after CreateTicket. That overload leaves Content unset when no
            // exception is given, and the description would otherwise never be sent.
            ticket.Content = description;
            _openSupports.PostTicket(ticket);
        }

        /// <summary>
        /// Creates the ticket.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>OpenSupportsTicket instance.</returns>
        private OpenSupportsTicket CreateTicket(Exception exception)
        {
            var ticket = new OpenSupportsTicket();
            
            // Every automatic ticket uses the same reporter address, so any regular-expression
            // check on Email applies to this constant value alone.
            ticket.Email = Constants.ExceptionUserIdentifier;
            // The title carries the exception message followed by the app version and the OS
            // platform, each on its own line. The full stack detail goes into Content instead.
            ticket.Title = exception.Message + "\nApp Version: " + _appVersion + "\nOS Platform: " + Environment.OSVersion;
            ticket.Content = Log.FormatException(exception);
            // The logger's current Attachment object is shared by reference with every ticket
            // created while it is set. Changing or clearing it affects only tickets created
            // afterwards.
            ticket.Attachment = Attachment;
            ticket.DepartmentId = OpenSupportsDepartments.AutomatedBugReports;
            
            return ticket;
        }
        
        /// <summary>
        /// Creates the ticket.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        /// <returns>OpenSupportsTicket instance.</returns>
        private OpenSupportsTicket CreateTicket(string message, Exception exception = null)
        {
            OpenSupportsTicket ticket;
            
            // Unlike the exception overload, the title is the caller's message unchanged, without
            // the app version text.
            ticket = new OpenSupportsTicket
            {
                Email = Constants.ExceptionUserIdentifier, 
                Title = message,
                Attachment = Attachment,
                DepartmentId = OpenSupportsDepartments.AutomatedBugReports
            };

            // Content is filled only from the exception, so a message-only ticket leaves it null.
            if (exception != null)
                ticket.Content = Log.FormatException(exception);

            return ticket;
        }
    }
}
