/*
 * Represents one outgoing SMS: the output data from its base class plus a phone number and a
 * unique identifier. It converts to and from an XML element named Sms. Setters raise change
 * notifications only when the value actually changes. Instances order by Id through CompareTo,
 * while SmsComparer orders them by phone number, shortest first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Sms
{
    public class Sms : OutputBaseObjectExt, ISms, IComparable<Sms>
    {
        string _phoneNumber;
        string _uniqueIdentifier;

        public Sms(int id, double? latitude, double? longitude, double? radius, string description, string countryCode, string languageCode, int groupId, int? userId, string phoneNumber, string uniqueIdentifier)
            : base(id, latitude, longitude, radius, description, countryCode, languageCode, groupId, userId)
        {
            _phoneNumber = phoneNumber;
            _uniqueIdentifier = uniqueIdentifier;
        }

        public Sms() { }

        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }

            set
            {
                // The equality check keeps a repeated assignment of the same value from calling
                // NotifyPropertyChanged. The constructor sets these fields directly, without
                // notifying.
                if (_phoneNumber != value)
                {
                    _phoneNumber = value;
                    NotifyPropertyChanged("PhoneNumber");
                }
            }
        }

        public string UniqueIdentifier
        {
            get
            {
                return _uniqueIdentifier;
            }

            set
            {
                if (_uniqueIdentifier != value)
                {
                    _uniqueIdentifier = value;
                    NotifyPropertyChanged("UniqueIdentifier");
                }
            }
        }

     
        /// <summary>
        /// Builds the copy through the full constructor, passing every value that constructor
        /// accepts.
        /// </summary>
        public override Cylerio.ASE.DataModel.DataObject.OutputBaseObject Clone()
        {
            Sms newSms = new Sms(Id, Latitude, Longitude, Radius, Description, CountryCode,
                               LanguageCode, GroupId, UserId, PhoneNumber, UniqueIdentifier);

            return newSms;
        }

        // Implement the generic CompareTo method which is defined in 
        // the IComparable interface. 
        public int CompareTo(Sms other)
        {
            return this.Id.CompareTo(other.Id);
        }

        public System.Xml.XmlElement SerializeObject(System.Xml.XmlDocument document, bool complete = true)
        {
            try
            {
                var outputNode = document.CreateElement("Sms");

                // Base-class properties are written first, as controlled by complete, so they come
                // before the phone and identifier children.
                WriteXmlOutputBaseObjectProperties(outputNode, complete);

                XmlElement element;

                // Null or empty values are left out entirely, so reading the element back leaves
                // them null.
                if (!string.IsNullOrEmpty(PhoneNumber))
                {
                    element = document.CreateElement("PhoneNumber");
                    element.InnerText = PhoneNumber;
                    outputNode.AppendChild(element);
                }
                if (!string.IsNullOrEmpty(UniqueIdentifier))
                {
                    element = document.CreateElement("UniqueIdentifier");
                    element.InnerText = UniqueIdentifier;
                    outputNode.AppendChild(element);
                }

                return outputNode;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Accepts only an element named Sms; any other element, or null, yields null.
        /// </summary>
        public static Sms DeSerializeObject(XmlElement element)
        {
            return DeSerializeObject(element, true);
        }

        public static Sms DeSerializeObject(XmlElement element, bool checkElementName)
        {
            try
            {
                if (element != null)
                {
                    // With checkElementName false, the element's name is ignored, so the same
                    // children can be read from an element of any name.
                    if (checkElementName && element.Name != "Sms")
                        return null;

                    Sms sms = new Sms();
                    // SelectNodes("*") returns only child elements, so text and comments are
                    // skipped. Each child is first offered to the base reader, then matched
                    // against the two SMS-specific names. Unknown children are ignored, and a
                    // failing child is logged without stopping the rest.
                    foreach (XmlElement iteratableElement in element.SelectNodes("*"))
                    {
                        try
                        {
                            ReadXmlOutputBaseObjectExtProperties(iteratableElement, sms);

                            if (iteratableElement.Name == "PhoneNumber")
                                sms.PhoneNumber = iteratableElement.InnerText;

                            if (iteratableElement.Name == "UniqueIdentifier")
                                sms.UniqueIdentifier = iteratableElement.InnerText;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                    }
                    return sms;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }
    }

    public class SmsComparer : IComparer<Sms>
    {
        /// <summary>
        /// Entries that are null or have no phone number sort first and tie with each other.
        /// Otherwise shorter numbers come first, so "999" precedes "1000" even though a plain
        /// string compare would put "1000" first. Equal lengths fall back to String.CompareTo,
        /// which compares by the current culture.
        /// </summary>
        public int Compare(Sms x, Sms y)
        {
            if (x == null || x.PhoneNumber == null)
            {
                if (y != null && y.PhoneNumber != null)
                    return -1;
                else
                    return 0;
            }
            else
            {
                if (y == null || y.PhoneNumber == null)
                    return 1;
                else
                {

                    int lengthX = x.PhoneNumber.Length;
                    int lengthComparison = lengthX.CompareTo(y.PhoneNumber.Length);

                    if (lengthComparison == 0)
                        return x.PhoneNumber.CompareTo(y.PhoneNumber);
                    else
                        return lengthComparison;
                }
            }
        }
    }
}
