// Stands in for Xamarin.Essentials.Email, EmailMessage and EmailAttachment of the Xamarin.Essentials
// library: opens the mail app with a message to compose (here: one line on standard output).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            PhoneLog.Write("Email.ComposeAsync to=" + string.Join(",", message.To)
                + " subject=" + message.Subject
                + " body=" + message.Body
                + " attachments=" + string.Join(",", message.Attachments.Select(a => a.FullPath)));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public EmailMessage()
        {
        }

        public EmailMessage(string subject, string body, params string[] to)
        {
            Subject = subject;
            Body = body;
            To.AddRange(to);
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();

        /// <summary>
        /// Internal and read-only in this stub, unlike Xamarin.Essentials, where To is a public
        /// list with a setter.
        /// </summary>
        internal List<string> To { get; } = new List<string>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        internal string FullPath { get; }
    }
}
