using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Errors;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IAlert : INotifyPropertyChanged
    {
        int Id { get; }
        int DomainId { get; set; }
        string MessageId { get; set; }
        string Kind { get; set; }
        string AdditionalInformation { get; set; }
        string XmlSource { get; }
        string OutputSms { get; set; }
        string OutputEmail { get; set; }
        AlertStatus Status { get; set; }
        DateTime DateTimeStart { get; set; }
        DateTime DateTimeStop { get; set; }
        IList<AlertSite> AlertSiteList { get; }

        bool AreEmailJobsFinished { get; }

        void AddError(IError error);
        void AddEmailJob(IJob job);
        void Update();
        MailMessage GetEmailMessage(string emailTemplate, string subjectPrefix);
        string GetSmsMessage();
        void GetAlertInfo(ref XmlWriter xmlWriter);
    }

    [ComVisible(false)]
    public interface IAlertExternal
    {
        bool AddSite(int id, bool sendEmail, bool sendSms, bool sendSmartphone);
        IAlertBody CreateAlertBody(string title, string link, string description, string eSource);
        bool SetAlertBody(IAlertBody alertBody, string kind);
        bool SetGisInformation(Alerts.Location.IGis gisInformation);
    }
}
