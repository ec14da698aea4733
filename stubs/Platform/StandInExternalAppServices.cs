// Stands in for the app projects' IExternalAppServices: handing over to the device's mail app, browser and messaging app.
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    // The other apps are not here: what the app hands over is kept, oldest first, in place of opening them.
    public class StandInExternalAppServices : IExternalAppServices
    {
        public class Email
        {
            public string Recipient { get; set; }
            public string Title { get; set; }
            public string MessageBody { get; set; }
            public string AttachmentPath { get; set; }
        }

        private static readonly List<Email> emails = new List<Email>();
        private static readonly List<string> urls = new List<string>();
        private static readonly List<string> messageRecipients = new List<string>();

        // The device is a tablet (collaboration is hidden on tablets).
        public static bool Tablet { get; set; }

        public static IReadOnlyList<Email> ComposedEmails { get { lock (emails) { return emails.ToArray(); } } }

        public static IReadOnlyList<string> OpenedUrls { get { lock (urls) { return urls.ToArray(); } } }

        public static IReadOnlyList<string> MessageClientRecipients { get { lock (messageRecipients) { return messageRecipients.ToArray(); } } }

        public Task SendEmailAsync(object context, string recipient, string title, string messageBody, string path)
        {
            lock (emails)
            {
                emails.Add(new Email { Recipient = recipient, Title = title, MessageBody = messageBody, AttachmentPath = path });
            }
            GarvaRel.Shared.Logger.Info($"Mail app opened: to '{recipient}', subject '{title}', attachment '{path}'");
            return Task.CompletedTask;
        }

        public void OpenUrl(object context, string urlString)
        {
            lock (urls)
            {
                urls.Add(urlString);
            }
            GarvaRel.Shared.Logger.Info("Browser opened: " + urlString);
        }

        public bool IsTablet() => Tablet;

        public void OpenMessageClient(object context, string phoneNumber)
        {
            lock (messageRecipients)
            {
                messageRecipients.Add(phoneNumber);
            }
            GarvaRel.Shared.Logger.Info("Messaging app opened for " + phoneNumber);
        }
    }
}
