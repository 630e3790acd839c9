/*
 * Extends the preset manager for notification entries with two test sends, one from explicit SMTP
 * settings and text and one from a notification entry, plus a read-only list of placeholders.
 */
using De.DorraRo;
using De.DorraRo.Model;
using System.Collections.ObjectModel;

namespace De.Lantavo.Server
{
    public interface ILantavoNotificationManager : ILantavoPresetManager<LantavoNotificationEntry>
    {
        void SendTestEmail(LantavoSmtpSetting setting, System.Guid id, string recipient, string subject, string emailBody);
        void SendTestNotificationEmail(System.Guid interactionId, LantavoNotificationEntry notificationEntry);

        ReadOnlyCollection<LantavoNotificationPlaceholder> Placeholders { get; }
    }
}
