/*
 * Reads an element's Id attribute as an integer, returning -1 when the attribute is missing, empty
 * or not a valid Int32.
 */
using System.Xml;
using System;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    [ComVisible(false)]
    public static class MessageLibrary
    {
        public static int GetId(XmlElement xmlElement)
        {
            string idString = xmlElement.GetAttribute("Id");
            int id;

            if (Int32.TryParse(idString, out id))
            {
                return id;
            }
            else
            {
                // A stored Id of -1 and a failed parse give the same result.
                return -1;
            }
        }        
    }
}
