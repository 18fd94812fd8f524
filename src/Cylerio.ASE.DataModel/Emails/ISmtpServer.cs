/*
 * An id-and-alias SMTP server that reports finishing through an event carrying an ISmtpServer, and
 * that can be disposed.
 */
using System;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.Emails
{
    [ComVisible(false)]
    public interface ISmtpServer : IId_Alias_Object
    {
        event EventHandler<ItemChangedEventArgs<ISmtpServer>> SmtpServerFinishedEvent;

        void Dispose();
    }
}
