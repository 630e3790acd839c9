/*
 * Sends one plain-text email through SMTP to a list of recipients, with optional file attachments,
 * and reports the outcome as an integer. The result is 250 on success, the server status code when
 * SmtpClient throws an SmtpException, and -1 for any other failure, which is traced instead of
 * thrown. Only null arguments escape as exceptions; missing or rejected attachment files are
 * traced and skipped so the mail is still sent.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

using De.DorraRo;

namespace De.Lantavo.Server
{
  public class LantavoEmailSender : ILantavoEmailSender
  {
    /// <summary>
    /// 250 is the SMTP reply code for a completed request, so callers can compare it with the
    /// status codes returned on failure.
    /// </summary>
    public static int SmtpResultSuccess { get { return 250; } }
    #region Methods

    /// see <see cref="ILantavoEmailSender.DoSendEmail"/>
    public int DoSendEmail(IEnumerable<string> recipients, string subject, string text, IEnumerable<string> attachmentPaths, LantavoSmtpSetting smtpSetting)
    {
      if (recipients == null)
      {
        throw new System.ArgumentNullException("recipients");
      }
      if (attachmentPaths == null)
      {
        throw new System.ArgumentNullException("attachmentPaths");
      }
      if (smtpSetting == null)
      {
        throw new System.ArgumentNullException("smtpSetting");
      }

      // summarize all recipients
      var allRecipients = string.Join(",", recipients);

      MailMessage mailMessage = null;
      try
      {
        // indent every line of the text
        if (!string.IsNullOrEmpty(text))
        {
          // For example "Hi\nBye" becomes "  Hi\n  Bye"; null or empty text is passed on
          // unchanged.
          text = "  " + text.Replace("\n", "\n  ");
        }

        // init Mail message
        mailMessage = new MailMessage(smtpSetting.SenderName,  // from
          allRecipients,  // to
          subject,
          text);

        mailMessage.BodyEncoding = Encoding.UTF8;

        // add attachments
        foreach (var attachmentPath in attachmentPaths)
        {
          // Errors for a single attachment are caught here so that one bad path stops neither the
          // other attachments nor the send.
          try
          {
            if (File.Exists(attachmentPath))
            {
              Attachment attachment = null;
              try
              {
                attachment = new Attachment(attachmentPath);
                mailMessage.Attachments.Add(attachment);
                attachment = null; // now owned by the mail message, must not be disposed here
              }
              finally
              {
                // Still set only when Add threw, so the attachment is disposed here instead of
                // being left open.
                if (attachment != null)
                {
                  attachment.Dispose();
                }
              }
            }
            else
            {
              LantavoTracer.TraceError("The file '{0}' cannot be added as attachment because the file does not exist.", attachmentPath);
            }
          }
          catch (System.ArgumentNullException exception)
          {
            LantavoTracer.TraceExceptionMessageAndType(exception);
          }
          catch (System.ArgumentException exception)
          {
            LantavoTracer.TraceExceptionMessageAndType(exception);
          }
        }

        // send the mail
        using (var smtpClient = new SmtpClient(smtpSetting.ServerName))
        {
          // use ssl
          smtpClient.EnableSsl = smtpSetting.UseSsl;

          // set port number
          smtpClient.Port = (int)smtpSetting.PortNumber;

          // Without a user name no credentials are set on the client.
          if (!string.IsNullOrEmpty(smtpSetting.UserName))
          {
            // sets credentials
            smtpClient.Credentials = new NetworkCredential(smtpSetting.UserName, smtpSetting.Password);
          }

          try
          {
            // send mail
            smtpClient.Send(mailMessage);

            return SmtpResultSuccess;
          }
          catch (SmtpException exception)
          {
            // get status code that was sent by the server
            return (int)exception.StatusCode;
          }
        }
      }
      catch (System.Exception exception)
      {
        LantavoTracer.TraceException(exception);
      }
      finally
      {
        if (mailMessage != null)
        {
          mailMessage.Dispose();
        }
      }

      // Reached only after the outer catch has traced an exception, for example an invalid sender
      // or recipient address rejected by MailMessage.
      return -1;
    }

    #endregion // Methods
  }
}
