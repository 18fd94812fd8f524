/*
 * Wraps a bool for XML serialization so that an element's text is read leniently as yes/no-style
 * flags but always written as "true" or "false". It converts implicitly to and from bool, so
 * callers can use it like a plain bool.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommonLibrary
{

    [ComVisible(false)]
    public struct TrueFalse : IXmlSerializable
    {
        // From our class to the value.
        private bool value;

        public static implicit operator bool(TrueFalse trueFalse)
        {
            return trueFalse.value;
        }

        // From the value to our class.
        public static implicit operator TrueFalse(bool b)
        {
            return new TrueFalse { value = b };
        }

        public XmlSchema GetSchema()
        {
            return (null);
        }

        // Explicitly load the element as a string and
        // parse its inner text into the value.
        public void ReadXml(XmlReader reader)
        {
            // ReadOuterXml consumes the whole element, tags included, and moves the reader past
            // it; the text between the first '>' and the last '<' is then taken as the value.
            string entireElement = reader.ReadOuterXml();

            int innerStart = entireElement.IndexOf('>') + 1;
            int innerLength = entireElement.LastIndexOf('<') - innerStart;

            string inner = "";
            // A self-closing element such as <Flag/> gives a negative length and so reads as
            // false.
            if (innerLength > 0)
            {
                // TrimStart and TrimEnd with an empty array remove white space, so " Yes " becomes
                // "yes" and reads as true.
                inner = entireElement
                    .Substring(innerStart, innerLength)
                    .TrimStart(new char[] { })
                    .TrimEnd(new char[] { });

                if (inner.Length > 0)
                {
                    inner = inner.ToLowerInvariant();
                }
            }

            switch (inner)
            {
                case "1":
                case "yes":
                case "y":
                case "true":
                case "t":
                    value = true;
                    break;

                default:
                    value = false;
                    break;
            }
        }

        // Explicitly save the structure as a string.
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString(value ? "true" : "false");
        }

        public override string ToString()
        {
            return value ? "true" : "false";
        }
    }
}
