/*
 * Carries an e-mail's subject and body text and converts it to and from XML. Serialize wraps each
 * part in CDATA inside Subject and Body elements under an E-mail element. Deserialize walks the
 * reader, remembers the most recent element name, and assigns any text or CDATA that follows it.
 */
using System.Xml;

using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
    public class Email
    {
        private string _subject;
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        private string _body;
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        public Email(string subject, string body)
        {
            Subject = subject;
            Body = body;
        }

        public Email() { }

        public static Email Deserialize(System.Xml.XmlReader reader)
        {
            Email email = new Email();
            string lastElement = null;

            // Runs until the reader is exhausted. The remembered name is only replaced at the next
            // start element. A second text node under the same name overwrites rather than
            // appends, so a Subject split into text and CDATA keeps only its last part.
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            lastElement = reader.Name;
                            break;

                        case XmlNodeType.CDATA:
                        case XmlNodeType.Text:
                            switch (lastElement)
                            {
                                case "Subject":
                                    email.Subject = reader.Value;
                                    break;
                                case "Body":
                                    email.Body = reader.Value;
                                    break;
                            }

                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    // A failing node is logged and skipped, and parts that are never found stay
                    // null.
                    Logger.LogException(ex);
                }
            }
            return email;
        }

        public void Serialize(ref XmlWriter writer)
        {
            writer.WriteStartElement("E-mail");
            writer.WriteStartElement("Subject");
            writer.WriteCData(Subject);
            writer.WriteEndElement();

            writer.WriteStartElement("Body");
            writer.WriteCData(Body);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

    }
}
