/*
 * SMS contract that adds a phone number and serializes the SMS into a given XML document. When
 * complete is omitted it defaults to true.
 */
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.Sms;

namespace Cylerio.ASE.DataModel.Sms
{
    [ComVisible(false)]
    public interface ISms : IOutputBaseObject
    {
        string PhoneNumber { get; set; }
        XmlElement SerializeObject(XmlDocument document, bool complete = true);
    }
}
