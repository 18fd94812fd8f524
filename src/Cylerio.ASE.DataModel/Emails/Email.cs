/*
 * Represents an e-mail output entry: an address and a unique identifier on top of the group-aware
 * output base. It serializes to an E-mail element through the inherited XmlElement writer and
 * reads one back child by child through the inherited reader. Clone and CloneAsEmail give copies,
 * and CompareTo orders entries by Id.
 */
using System;
using System.Xml;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Emails
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Email : OutputBaseObjectExt, IEmail, IComparable<Email>
    {
        private string _emailAddress;
        private string _uniqueIdentifier;

        public Email(int id, double? latitude, double? longitude, double? radius, string description, string countryCode, string languageCode, int groupId, int? userId, string emailAddress, string uniqueIdentifier) : base(id, latitude, longitude, radius, description, countryCode, languageCode, groupId, userId)
        {
            _emailAddress = emailAddress;
            _uniqueIdentifier = uniqueIdentifier;
        }

        public Email()
        {
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                if (_emailAddress != value)
                {
                    _emailAddress = value;
                    NotifyPropertyChanged("EmailAddress");
                }
            }
        }

        public string UniqueIdentifier
        {
            get { return _uniqueIdentifier; }
            set
            {
                if (_uniqueIdentifier != value)
                {
                    _uniqueIdentifier = value;
                    NotifyPropertyChanged("UniqueIdentifier");
                }
            }
        }

        public int CompareTo(Email other)
        {
            // Orders by Id alone; a null other throws NullReferenceException.
            return Id.CompareTo(other.Id);
        }

        /// <summary>
        /// Base properties are appended first, then EmailAddress and UniqueIdentifier only when
        /// they are non-empty. Exceptions are logged and give null.
        /// </summary>
        public XmlElement SerializeObject(XmlDocument document, bool complete = true)
        {
            try
            {
                XmlElement element = document.CreateElement("E-mail");

                WriteXmlOutputBaseObjectProperties(element, complete);

                XmlElement childElement;

                if (!String.IsNullOrEmpty(EmailAddress))
                {
                    childElement = document.CreateElement("EmailAddress");
                    childElement.InnerText = EmailAddress;
                    element.AppendChild(childElement);
                }

                if(!String.IsNullOrEmpty(UniqueIdentifier))
                {
                    childElement = document.CreateElement("UniqueIdentifier");
                    childElement.InnerText = UniqueIdentifier;
                    element.AppendChild(childElement);
                }

                return element;
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
            return null;
        }

        public IEmail CloneAsEmail()
        {
            return new Email(Id, Latitude, Longitude, Radius, Description, CountryCode, LanguageCode, GroupId, UserId, _emailAddress, UniqueIdentifier);
        }

        public static Email DeSerializeObject(XmlElement element)
        {
            // Same as the two-argument overload with the element name check switched on.
            return DeSerializeObject(element, true);
        }

        /// <returns>if element does not fit then null</returns>
        public static Email DeSerializeObject(XmlElement element, bool checkElementName)
        {
            // With checkElementName false, any element name is accepted. A null element yields
            // null.
            try
            {
                if (element != null)
                {
                    if (checkElementName && element.Name != "E-mail")
                    {
                        return null;
                    }
                    
                    Email email = new Email();

                    foreach (XmlElement childElement in element)
                    {
                        try
                        {
                            // Base, group and user properties are matched first and the address
                            // and identifier checks follow; a child name that matches nothing has
                            // no effect.
                            ReadXmlOutputBaseObjectExtProperties(childElement, email);

                            if (childElement.Name == "EmailAddress")
                            {
                                email.EmailAddress = childElement.InnerText;
                            }

                            if (childElement.Name == "UniqueIdentifier")
                            {
                                email.UniqueIdentifier = childElement.InnerText;
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.LogException(exception);
                        }
                    }

                    return email;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }

            return null;
        }

        public override OutputBaseObject Clone()
        {
            // Same copy as CloneAsEmail, but typed as OutputBaseObject, so Clone through a base
            // reference keeps the e-mail fields.
            return new Email(Id, Latitude, Longitude, Radius, Description, CountryCode, LanguageCode, GroupId, UserId, _emailAddress, UniqueIdentifier);
        }
    }
}
