/*
 * Error that also carries the list of addresses it applies to and writes both into its XML full
 * message. CreateMessage produces a Description root holding an info element and an address-list
 * element, and the XmlElement constructor reads that same shape back. MergeError lets a job keep
 * one AddressError per kind while gathering the addresses of every failure folded into it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Errors
{
    [ComVisible(false)]
    public class AddressError : Error
    {
        private IList<string> addressList = new List<string>();
        public IList<string> AddressList
        {
            get { return addressList; }
            set { addressList = value; }
        }

        public AddressError(string id, Exception exception, string kind)
            : base(id, kind, exception)
        {

        }

        public AddressError(string id, string message, string kind)
            : base(id, kind, message)
        {

        }

        /// <summary>
        /// The base constructor first sets the message to all the text under Description. The info
        /// element found here then replaces it, so only that text remains. Empty addresses are
        /// skipped.
        /// </summary>
        public AddressError(XmlElement element, string kind)
            : base(element, kind)
        {
            // Any other root name leaves the message null and the address list empty.
            if (element.Name == "Description")
            {
                foreach (XmlElement subElement in element)
                {
                    if (subElement.Name == TagLibrary.InfoTag)
                    {
                        message = subElement.InnerText;
                    }
                    if (subElement.Name == TagLibrary.AddressListTag)
                    {
                        foreach (XmlElement subElement2 in subElement)
                        {
                            if (subElement2.Name == "Address")
                            {
                                string address = subElement2.InnerText;
                                if (!string.IsNullOrEmpty(address))
                                {
                                    addressList.Add(address);
                                }
                            }
                        }
                    }

                }
            }
        }

        public override void MergeError(IError error)
        {
            base.MergeError(error);

            AddressError addressError = error as AddressError;

            if (addressError != null)
            {
                // Adds only addresses not already present, so merging the same failure twice
                // creates no duplicates. Example: [a, b] merged with [b, c] gives [a, b, c].
                foreach (string address in addressError.AddressList)
                {
                    if (!addressList.Contains(address))
                    {
                        addressList.Add(address);
                    }
                    
                }

            }
            
        }

        /// <summary>
        /// If building the document throws, the exception is logged and null is returned.
        /// </summary>
        protected override string CreateMessage()
        {
            try
            {
                var doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("Description"));
                XmlElement root = doc.DocumentElement;
                if (root != null)
                {
                    XmlElement infoMessage = doc.CreateElement(TagLibrary.InfoTag);
                    infoMessage.InnerText = message;
                    root.AppendChild(infoMessage);

                    XmlElement addressListElement = doc.CreateElement(TagLibrary.AddressListTag);
                    foreach (string s in AddressList)
                    {
                        XmlElement smsElement = doc.CreateElement("Address");
                        smsElement.InnerText = s;
                        addressListElement.AppendChild(smsElement);
                    }
                    root.AppendChild(addressListElement);
                }
                return doc.InnerXml;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }
    }
}
