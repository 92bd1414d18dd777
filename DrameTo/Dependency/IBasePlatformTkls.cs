/*
 * Declares platform services that compose email messages, with an attached file or with logs, and
 * remove an old repository tare table.
 */
using Plugin.Messaging;

namespace DrameTo.Dependency {
    public interface IBasePlatformTkls {
        IEmailMessage SendEmail (string mailto, string caption, string pathFile, string text);
        IEmailMessage SendEmailAndLogs (string mailto, string caption, string text);

        void RemoveOldRepositoryTareTable ();
    }
}
