using System;
using System.Collections.Generic;
using Rennonex.Debug;

namespace Rennonex.Common.Reporting.Freshdesk
{
  /// <summary>
  /// Turns log calls into helpdesk tickets. A call posts a ticket only when its level's flag is set
  /// by SetLogLevel; Send posts regardless of level.
  /// </summary>
  public class FreshdeskLogger
  {
    #region Members

    //====================================================== Static Fields

    private static FreshdeskLogger s_Instance = null;

    private readonly string m_AppVersion;//======================................ Application version

    private LogLevel m_LogLevel;//========================================= Loging level

    private readonly FreshdeskClient m_Freshdesk;//================== Freshdesk client

    //================================================ Static Properties

    public static FreshdeskLogger Instance
    {
      // The constructor never assigns this, so callers must set Instance themselves before
      // anything reads it.
      get { return s_Instance; }
      set { s_Instance = value; }
    }

    //================================================== Properties

    public List<FreshdeskAttachment> Attachments { get; set; }

    public bool IsGenuine { get; set; }

    #endregion Members

    #region Methods

    //===================================================== Constructor

    public FreshdeskLogger(string apiKey, string apiUrl, string appVersion)
    {
      // Each logger owns its own client, built from the key and URL given here.
      m_Freshdesk = new FreshdeskClient(apiKey, apiUrl);
      m_AppVersion = appVersion;
    }

    //===================================================== Helper

    /// <summary>
    /// Determines if the logLevel contains the specified logLevel
    /// </summary>
    /// <param name="logLevel">log level</param>
    /// <returns>True if it has log level, else False</returns>
    private bool HasLogLevel(LogLevel logLevel)
    {
      // LogLevel is used as a flag set, so several levels can be enabled at once. Until
      // SetLogLevel is called, m_LogLevel holds the enum's default value.
      return m_LogLevel.HasFlag(logLevel);
    }

    //===================================================== Setter

    /// <summary>
    /// Sets the log level
    /// </summary>
    /// <param name="logLevel">log mode for the file logging system</param>
    public void SetLogLevel(LogLevel logLevel)
    {
      // This replaces the whole level set rather than adding to it.
      m_LogLevel = logLevel;
    }

    //================================================================ Trace

    /// <summary>
    /// Prints out a trace logging message
    /// </summary>
    /// <param name="message">message to print out</param>
    public void Trace(string message, Exception exception = null)
    {
      // The level is checked first, so no ticket is built when Trace is disabled.
      if (!HasLogLevel(LogLevel.Trace))
      {
        return;
      }

      var ticket = CreateTicket(message, exception);
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      m_Freshdesk.PostTicket(ticket);
    }

    /// <summary>
    /// Prints out a debug logging message
    /// </summary>
    /// <param name="message">message to print out</param>
    public void Debug(string message, Exception exception = null)
    {
    }

    public void Debug(Exception exception)
    {
    }

    #endregion

    #region Key Click Logger

    /// <summary>
    /// Prints out an information logging message
    /// </summary>
    /// <param name="message">message to print out</param>
    public void Info(string message, Exception exception = null)
    {
      if (!HasLogLevel(LogLevel.Information))
      {
        return;
      }

      var ticket = CreateTicket(message, exception);
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      m_Freshdesk.PostTicket(ticket);
    }
    #endregion

    #region Interface Logger

    /// <summary>
    /// Prints out a warning logging message
    /// </summary>
    /// <param name="message">message to print out</param>
    public void Warning(string message, Exception exception = null)
    {
      if (!HasLogLevel(LogLevel.Warning))
      {
        return;
      }

      var ticket = CreateTicket(message, exception);
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      m_Freshdesk.PostTicket(ticket);
    }

    public void Warning(Exception exception)
    {
      if (!HasLogLevel(LogLevel.Warning))
      {
        return;
      }

      // This overload takes its subject from the exception itself, so the exception must not be
      // null.
      var ticket = CreateTicket(exception);
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      m_Freshdesk.PostTicket(ticket);
    }

    #endregion

    #region Error Logger

    /// <summary>
    /// Prints out an error logging message
    /// </summary>
    /// <param name="message">message to print out</param>
    public void Error(string message, Exception exception = null)
    {
      if (!HasLogLevel(LogLevel.Error))
      {
        return;
      }

      var ticket = CreateTicket(message, exception);
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      m_Freshdesk.PostTicket(ticket);
    }

    /// <summary>
    /// Prints out an error logging message
    /// </summary>
    /// <param name="exception">exception to print out</param>
    public void Error(Exception exception)
    {
      if (!HasLogLevel(LogLevel.Error))
      {
        return;
      }

      var ticket = CreateTicket(exception);
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      m_Freshdesk.PostTicket(ticket);
    }

    /// <summary>
    /// Prints out a critical error logging message
    /// </summary>
    /// <param name="message">message to print out</param>
    public void Fatal(string message, Exception exception = null)
    {
      if (!HasLogLevel(LogLevel.Fatal))
      {
        return;
      }

      var ticket = CreateTicket(message, exception);
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      m_Freshdesk.PostTicket(ticket);
    }

    /// <summary>
    /// Prints out a critical error logging message
    /// </summary>
    /// <param name="exception">exception to print out</param>
    public void Fatal(Exception exception)
    {
      if (!HasLogLevel(LogLevel.Fatal))
      {
        return;
      }

      var ticket = CreateTicket(exception);
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      m_Freshdesk.PostTicket(ticket);
    }
    #endregion

    #region User Logger

    /// <summary>
    /// Posts a ticket directly to freshdesk (no log level)
    /// </summary>
    /// <param name="subject">Message to print out</param>
    /// <param name="description">Message to print out</param>
    public void Send(string subject, string description)
    {
      var ticket = CreateTicket(subject, null);
      // Send has no exception, so Description is filled here after creation. This method skips the
      // log-level check entirely.
      ticket.Description = description;
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;

      m_Freshdesk.PostTicket(ticket);
    }
    #endregion

    #region Setter

    /// <summary>
    /// Creates a Freshdesk ticket with an exception as description
    /// </summary>
    /// <param name="exception">Exception to use as ticket description and message</param>
    /// <returns></returns>
    private FreshdeskTicket CreateTicket(Exception exception)
    {
      var ticket = new FreshdeskTicket();
      ticket.UserEmail = "rennonex.crashlog@rennonex.de";
      // The exception must not be null, because its Message is read here. The subject is the
      // message, then the version, then an empty pair of parentheses.
      ticket.Subject = $"{exception.Message}: {m_AppVersion} ()";
      // The full formatted exception goes in the description, while the subject carries only its
      // message.
      ticket.Description = exception.FormatException();

      // The ticket receives a reference to the same list, not a copy. Changing Attachments
      // afterwards therefore changes what every ticket still holding it carries.
      ticket.Attachments = Attachments;

      ticket.AppVersion = m_AppVersion;
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      ticket.ResponderId = 43013952975;
      ticket.Status = TicketStatus.Closed;
      // IsGenuine is read at creation time, so toggling it only affects tickets created
      // afterwards.
      ticket.GroupId = IsGenuine ? 12000002233ul : 12000002234ul;

      return ticket;
    }

    /// <summary>
    /// Creates a Freshdesk ticket with an exception as description
    /// </summary>
    /// <param name="exception">Exception to use as ticket description and message</param>
    /// <returns></returns>
    private FreshdeskTicket CreateTicket(string message, Exception exception = null)
    {
      var ticket = new FreshdeskTicket();
      ticket.UserEmail = "rennonex.crashlog@rennonex.de";
      ticket.Subject = message;

      ticket.Attachments = Attachments;

      ticket.AppVersion = m_AppVersion;
      ticket.TypeOfProblem = TypeOfProblem.UnhandledException;
      ticket.ResponderId = 43013952975;
      // Every ticket is created already closed and assigned to the same fixed responder.
      ticket.Status = TicketStatus.Closed;
      ticket.GroupId = IsGenuine ? 12000002233ul : 12000002234ul;

      // Without an exception, Description stays unset, so the ticket carries only the message as
      // its subject.
      if (exception == null)
      {
        return ticket;
      }

      ticket.Description = exception.FormatException();
      return ticket;
    }
    #endregion
  }
}
