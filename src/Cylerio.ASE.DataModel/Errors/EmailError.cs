/*
 * Address error for email failures; it adds only constructors and otherwise behaves like
 * AddressError.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Errors
{
    [ComVisible(false)]
    public class EmailError : AddressError
    {
        public EmailError(string id, Exception exception, string kind) : base(id, exception, kind)
        { }

        public EmailError(string id, string message, string kind) : base(id, message, kind)
        { }

        /// <summary>
        /// The message is the prefix followed by the exception chain; prefix "Send: " with outer
        /// "A" and inner "B" gives "Send: A B".
        /// </summary>
        public EmailError(string id, string prefix, Exception exception, string kind) : base(id, prefix + FormatException(exception), kind)
        { }

        public EmailError(XmlElement element, string kind) : base(element, kind)
        { }
    }
}
