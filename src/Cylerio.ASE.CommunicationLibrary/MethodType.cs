/*
 * Names the server operations, one per member, that create, add, update, delete, remove or
 * synchronize data. Values are implicit and numbered from zero in the order written, so inserting
 * or reordering a member changes the number of every member after it.
 */
namespace Cylerio.ASE.CommunicationLibrary
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The calls the GUI client queues for its worker thread
    /// </summary>
    [ComVisible(false)]
    public enum MethodType
    {
        AddEmailToGroup,
        AddGroupToSite,
        AddSmsToGroup,
        AddSmtpServerToSite,
        CreateDb,
        CreateGroup,
        CreateSite,
        CreateSmsAccount,
        CreateSmtpServer,
        DeleteAllAlerts,
        DeleteAllEvents,
        DeleteGroups,
        DeleteSites,
        DeleteSmsAccount,
        DeleteSmtpServer,
        RemoveEmailsFromGroup,
        RemoveGroupFromSite,
        RemoveSmsListFromGroup,
        RemoveSmtpServerFromSite,
        SynchronizeWithMS,
        UpdateEmail,
        UpdateGroup,
        UpdateSite,
        UpdateSms,
        UpdateSmsAccount,
        UpdateSmtpServer
    }
}
