/*
 * Declares one send call: recipients, subject, text, attachment paths and SMTP settings in, an int
 * out.
 */
using De.DorraRo;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoEmailSender
    {
        int DoSendEmail(IEnumerable<string> recipients, string subject, string text, IEnumerable<string> attachmentPaths, LantavoSmtpSetting smtpSetting);
    }
}
