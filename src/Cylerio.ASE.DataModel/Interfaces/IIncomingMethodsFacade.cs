/*
 * Declares only events and no methods: one list-changed notification for each entity type (groups,
 * sites, domains, SMTP servers, SMS accounts, SMS, emails, smartphone apps, ASE and MS servers,
 * templates), plus a database status event and a configuration event. Subscribers get typed
 * argument objects, and the implementer decides when each event fires.
 */
using System;
using System.Runtime.InteropServices;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Sms;
using Cylerio.ASE.DataModel.Smartphones;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IIncomingMethodsFacade
    {
        event EventHandler<ListChangedEventArgs<Group>> GroupListChanged;
        event EventHandler<ListChangedEventArgs<Site>> SiteListChanged;
        event EventHandler<ListChangedEventArgs<Domain>> DomainListChanged;
        event EventHandler<ListChangedEventArgs<SmtpServer>> SmtpServerListChanged;
        event EventHandler<ListChangedEventArgs<SmsAccount>> SmsAccountListChanged;
        /// <summary>
        /// Written as Sms.Sms because the Sms namespace and the Sms type share a name.
        /// </summary>
        event EventHandler<ListChangedEventArgs<Sms.Sms>> SmsListChanged;
        event EventHandler<ListChangedEventArgs<Email>> EmailListChanged;
        event EventHandler<ListChangedEventArgs<SmartphoneApp>> SmartphoneAppListChanged;
        event EventHandler<ListChangedEventArgs<AseServer>> AseServerListChanged;
        event EventHandler<ListChangedEventArgs<MsServer>> MsServerListChanged;
        event EventHandler<ListChangedEventArgs<Template>> TemplateListChanged;
        event EventHandler<DbStatusEventArgs> DbStatusChanged;
        /// <summary>
        /// Uses item-changed rather than list-changed arguments, because the configuration settings
        /// are a single object.
        /// </summary>
        event EventHandler<ItemChangedEventArgs<ConfigurationSettings>> ConfigurationSettingsChanged;
    }
}
