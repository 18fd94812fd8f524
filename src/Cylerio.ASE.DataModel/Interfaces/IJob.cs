/*
 * Describes a tracked job: an id, a done flag, its collected errors, counts of finished items with
 * and without errors, property-change notification and an error event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.ASE.DataModel.EventArgs;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IJob : INotifyPropertyChanged
    {
        int Id { get; }
        bool IsJobDone { get; }
        IList<IError> ErrorList { get; }
        int DoneWithErrorListCount { get; }
        int DoneListCount { get; }

        event EventHandler<IErrorEventArgs> ErrorEvent;
    }
}
