/*
 * Exposes one server entry read through the .NET configuration system: a required integer index
 * that keys the entry inside its collection, plus a required IP address string and a required
 * port, each read from the element's attribute values.
 */
using System;
using System.Configuration;

namespace Cylerio.ASE.CommunicationLibrary
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AseServerElement : ConfigurationElement
    {
        [ConfigurationProperty("index", IsKey = true, IsRequired = true, IsDefaultCollection = false)]
        public Int32 Index
        {
            get { return (Int32)this["index"]; }
        }

        [ConfigurationProperty("ipAddress", IsKey = false, IsRequired = true, IsDefaultCollection = false)]
        public String IpAddress
        {
            get { return (String)this["ipAddress"]; }
        }

        [ConfigurationProperty("port", IsKey = false, IsRequired = true)]
        public Int32 Port
        {
            get { return (int)this["port"]; }
        }

    }
}
