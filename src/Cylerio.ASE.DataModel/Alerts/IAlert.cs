/*
 * Contracts for alerts: IAlert exposes identity, kind, status, time window, sites and email and
 * SMS output, and raises property-change notifications, while IAlertExternal lets outside code add
 * sites with per-channel send flags and attach GIS information.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.Alerts
{
    [ComVisible(false)]
    public interface IAlert : INotifyPropertyChanged
    {
        int Id { get; }
        int DomainId { get; set; }
        string MessageId { get; set; }
        string Kind { get; set; }
        string XmlSource { get; }
        string OutputSms { get; set; }
        string OutputEmail { get; set; }
        AlertStatus Status { get; set; }
        DateTime DateTimeStart { get; set; }
        DateTime DateTimeStop { get; set; }
        IList<AlertSite> AlertSiteList { get; }

        bool AreEmailJobsFinished { get; }

        /// <summary>
        /// Callers that omit sendEvent get true.
        /// </summary>
        void AddError(IError error, bool sendEvent = true);
        void AddEmailJob(IJob job);
        MailMessage GetEmailMessage(string countryCode, string languageCode);
        string GetSmsMessage(string countryCode, string languageCode);
        /// <summary>
        /// Writes into a writer the caller owns, matching the ref XmlWriter pattern of the message
        /// header helpers.
        /// </summary>
        void GetAlertInfo(ref XmlWriter xmlWriter);
    }

    [ComVisible(false)]
    public interface IAlertExternal
    {
        bool AddSite(int id, bool sendEmail, bool sendSms, bool sendSmartphone, bool sendSocialMedia);
        bool SetGisInformation(Alerts.Location.IGis gisInformation);
    }
}
