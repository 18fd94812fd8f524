/*
 * Declares the alert interfaces: six with no members, plus IMessageList, whose AddMessage takes an
 * IMessage and returns a bool. AlertBody implements IAlertBody.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts
{
    // The external (COM-facing) faces of the alert objects; their callers use the classes

    [ComVisible(false)]
    public interface IAlertBody
    {
    }

    [ComVisible(false)]
    public interface IMessageBodyItem
    {
    }

    [ComVisible(false)]
    public interface IMessage
    {
    }

    [ComVisible(false)]
    public interface IEmailMessage
    {
    }

    [ComVisible(false)]
    public interface IAlertLanguageItemExternal
    {
    }

    [ComVisible(false)]
    public interface IMessageLanguageItemExternal
    {
    }

    [ComVisible(false)]
    public interface IMessageList
    {
        bool AddMessage(IMessage newIMessage);
    }
}
