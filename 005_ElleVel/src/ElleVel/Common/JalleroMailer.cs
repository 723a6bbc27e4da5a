using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace ElleVel.Common
{
    /// <summary>Hands files to Outlook as a new mail.</summary>
    public class JalleroMailer
    {
        /// <summary>Opens a new Outlook mail with the files attached, for the user to finish and send.</summary>
        public void SendMailWithAttachments(List<string> files)
        {
            var app = new Microsoft.Office.Interop.Outlook.Application();
            var mail = (MailItem)app.CreateItem(OlItemType.olMailItem);
            foreach (var file in files)
            {
                mail.Attachments.Add(file);
            }
            mail.Display();
        }
    }
}
