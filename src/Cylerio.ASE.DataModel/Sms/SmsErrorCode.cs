/*
 * Result codes for SMS sending. Unknown is explicitly zero, so an uninitialised code reads as
 * Unknown, and Success is 1. The rest count up in order, so reordering members changes their
 * values.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Sms
{
    [ComVisible(false)]
    public enum SmsErrorCode
    {
        Unknown = 0,
        Success,
        No_Username,
        No_Password,
        No_Originator,
        No_Recipients,
        No_Message,
        Wrong_Recipients,
        Wrong_Originator,
        Wrong_Message,
        Wrong_Parameter,
        Wrong_Username_Password,
        Insufficient_Credits,
        Unreachable_Gateway,
        /// <summary>
        /// Distinct from Unknown: counting up from Success = 1, this member's value is 14.
        /// </summary>
        Unknown_Error,
        Invalid_Timestamp,
        Invalid_Timestamp_Notation,
        Timestamp_Expired,
        Message_Too_Long,
        IpAddress_Not_Allowed
    } ;
}
