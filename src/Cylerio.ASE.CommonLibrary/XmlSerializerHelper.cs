/*
 * Writes an object's ToString text as a named child element and reads an element's text back as an
 * int. Failures are reported through return values and the logger instead of being thrown.
 */
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.CommonLibrary
{
    [ComVisible(false)]
    public static class XmlSerializerHelper
    {
        public static bool SerializeObject(XmlElement parentElement, string name, object serializeObject)
        {
            // A null object counts as success but appends no element.
            if (serializeObject == null)
            {
                return true;
            }
            if (parentElement == null || parentElement.OwnerDocument == null)
            {
                return false;
            }
            try
            {
                // CreateElement throws for a name that is not a valid XML name; that is logged and
                // reported as false.
                var element = parentElement.OwnerDocument.CreateElement(name);
                element.InnerText = serializeObject.ToString();
                parentElement.AppendChild(element);
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
            return false;
        }

        public static int DeserializeObject(XmlElement xmlElement)
        {
            int result;
            try
            {
                var success = int.TryParse(xmlElement.InnerText, out result);       
                // Non-integer text gives -1; a null element throws inside the try and also gives
                // -1.
                if (!success)
                {
                    result = -1;
                }  
            }
            catch (System.Exception ex)
            {
                result =-1;
                Logger.LogException(ex);
            }
            return result;
        }
    }
}
