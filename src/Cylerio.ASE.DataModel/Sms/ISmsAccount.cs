/*
 * SMS provider account with a read-only name, provider, credentials, sender, limit and domain, a
 * settable count, a removal flag and a finished event.
 */
using System;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.EventArgs;

namespace Cylerio.ASE.DataModel.Sms
{
    [ComVisible(false)]
    public interface ISmsAccount : IId_Alias_Object
    {
        #region Properties
        string Name { get; }
        ProviderType Provider { get; }
        string Parameters { get; }
        string Password { get; }
        string UserName { get; }
        string From { get; }
        int MaximumNumberOfSms { get; }
        int? DomainId { get; }
        int Count { get; set; }
        bool CanBeRemoved { get; }
        #endregion

        event EventHandler<ItemChangedEventArgs<ISmsAccount>> SmsAccountFinishedEvent;

        /// <summary>
        /// Declared here directly rather than through IDisposable, so a using statement cannot take
        /// this interface type.
        /// </summary>
        void Dispose();
    }
}
