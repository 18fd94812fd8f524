/*
 * Subscription operations, each returning a bool. SMS and email entries can be added straight to a
 * group by alias, queued for confirmation with a sending account and template, confirmed, or
 * removed from a list of group aliases. SMS calls also pass URL info, an account alias and a
 * template id. Email confirmation is keyed by a Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.Sms;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface ISubscriptionFacade
    {
        bool AddSmsToGroup(int groupAlias, Sms.Sms sms, string urlInfo, int smsAccountAlias, int templateId);
        bool AddSmsToConfirm(int groupAlias, Sms.Sms sms, string urlInfo, string keyword, int smsAccountAlias, int templateId);
        bool ConfirmSms(string phoneNumber, string keyword, string urlInfo, int smsAccountAlias, int templateId);
        bool DeleteSmsByGroupAliasAndPhoneNumber(List<int> groupAliases, string phoneNumber, string urlInfo, int smsAccountAlias, int templateId);
        bool AddEmailToGroupByAlias(int groupAlias, Email email);
        bool AddEmailToConfirm(int groupAlias, Email email, int smtpServerAlias, int templateId);
        bool ConfirmEmail(Guid emailGuid);
        bool DeleteEmailByGroupAliasAndEmailAddress(List<int> groupAliases, string emailAddress);
    }
}
