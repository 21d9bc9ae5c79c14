using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MiracleServiceNotification
{
    /// <summary>
    /// Status of Email: SMTP Webhook
    /// </summary>
    public class EmailStatus : EmailStatusFields
    {
        /// <summary>
        /// Email of the sent email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Status of the email
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("event")]
        public string EventStatus { get; set; }

        /// <summary>
        /// Date and time of the event
        /// </summary>
        public DateTime EventDateTime { get; set; }

        /// <summary>
        /// Timestamp of the envet
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("timestamp")]
        public int WebhookTimestap { get; set; }
    }

    /// <summary>
    /// Status of Email: SMTP Webhook
    /// </summary>
    public class EmailStatusFields
    {
        /// <summary>
        /// Application name
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// License ID
        /// </summary>
        public int LicenseId { get; set; }

        /// <summary>
        /// LinkID
        /// </summary>
        public string LinkId { get; set; }

        /// <summary>
        /// Area ID
        /// </summary>
        public int AreaId { get; set; }

        /// <summary>
        /// Subject of tthe email
        /// </summary>
        public string EmailSubject { get; set; }
    }

    /// <summary>
    /// Model to send API request for SendGrid
    /// </summary>
    public class SendGridEmail
    {
        /// <summary>
        /// The email sender. New API does not accept a list anymore
        /// </summary>
        public sendGridEmailAddress From { get; set; }

        /// <summary>
        /// List of recipients
        /// </summary>
        public List<sendGridEmailAddress> Tos { get; set; }

        /// <summary>
        /// Email list for CC
        /// </summary>
        public List<sendGridEmailAddress> CCs { get; set; }

        /// <summary>
        /// List for BCC
        /// </summary>
        public List<sendGridEmailAddress> BCCs { get; set; }

        /// <summary>
        /// List for reply TO
        /// </summary>
        public sendGridEmailAddress ReplyTo { get; set; }

        /// <summary>
        /// Email subject
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Set to enable tracking
        /// </summary>
        public bool EnableEmailTracking { get; set; } = false;

        /// <summary>
        /// Used for text version of the body
        /// </summary>
        public string PlainTextBodyContent { get; set; }

        /// <summary>
        /// Used for HTML version of the body content.
        /// </summary>
        public string HtmlBodyContent { get; set; }

        /// <summary>
        /// Content list to show all contents
        /// </summary>
        public List<Content> Contents { get; set; }

        /// <summary>
        /// Attachments for the email.
        /// </summary>
        public List<Attachment> Attachments { get; set; }
    }

    /// <summary>
    /// Enable sendgrid email tracking parameters.
    /// </summary>
    public class SendGridEmailEnableTracking : SendGridEmail
    {
        /// <summary>
        /// Constructor for tracking email parameters.
        /// </summary>
        public SendGridEmailEnableTracking()
        {
        }

        /// <summary>
        /// Used for sending email tracking parameters to the SendGrid Web API.
        /// </summary>
        public EmailStatusFields EmailStatusTrackingFields { get; set; }
    }

    /// <summary>
    /// Model to send API request for SendGrid
    /// </summary>
    public class sendGridEmailAddress
    {
        /// <summary>
        /// EMail address
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Name of the email Recipient.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Used for the content list elements in the new API for SendGrid Web
    /// </summary>
    public class Content
    {
        /// <summary>
        /// Format of the email Content Body. Either ‘text/plain’ for plain text or ‘text/html’ for html text
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Used to pass on the value of the content being sent to the SendGrid API.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Used for the Attachment list elements in the new SendGrid API.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// The attachment name of the email
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Type of the attachment
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// the attachment value encoded in base64
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// Used to send SMS using Miracle Twilio API
    /// </summary>
    public class TwilioSms
    {
        /// <summary>
        /// Used to declare the receiver phone number. It must include the country code.
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// The SMS content.
        /// </summary>
        public string Body { get; set; }
    }

    /// <summary>
    /// Email status names as the status service sends them; the number is what is stored.
    /// </summary>
    public enum EmailStatusEnum
    {
        sent = 1, processed = 2, dropped = 3, delivered = 4, deferred = 5, bounce = 6, open = 7, click = 8,
        spamreport = 9, unsubscribe = 10, group_unsubscribe = 11, group_resubscribe = 12
    }

    /// <summary>
    /// Address check used before a recipient is added to a mail.
    /// </summary>
    public static class RegexUtilities
    {
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            return System.Text.RegularExpressions.Regex.IsMatch(email.Trim(),
                @"^[^@\s;,]+@[A-Za-z0-9](?:[A-Za-z0-9-]*[A-Za-z0-9])?(?:\.[A-Za-z0-9](?:[A-Za-z0-9-]*[A-Za-z0-9])?)*$");
        }
    }
}
