/*
 * Holds one site's alert delivery switches, a numeric id plus one on/off flag per channel (e-mail,
 * SMS, smartphone, social media), and moves them to and from XML. Serialize writes a Site element
 * that carries the id as an attribute and one child element per channel, whose send attribute
 * holds "yes" or "no". Deserialize reads that same layout back and builds a new instance through
 * the constructor. The two methods share no state, only the element and attribute names, so
 * renaming any of them on one side breaks the round trip.
 */
using System;

using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
    public class AlertSite
    {
        public int ID;
        public bool SendEmail;
        public bool SendSms;
        public bool SendSmartphone;
        public bool SendSocialMedia;

        public AlertSite(int id, bool sendEmail, bool sendSms, bool sendSmartphone, bool sendSocialMedia)
        {
            ID = id;
            SendEmail = sendEmail;
            SendSms = sendSms;
            SendSmartphone = sendSmartphone;
            SendSocialMedia = sendSocialMedia;
        }

        /// <summary>
        /// Writes a balanced Site element, so the writer ends at the depth it started at. The send
        /// attribute name comes from TagLibrary.SendTag, which Deserialize also looks up.
        /// </summary>
        public void Serialize(ref System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Site");

            writer.WriteAttributeString("Id", ID.ToString());

            writer.WriteStartElement("E-mail");
            writer.WriteAttributeString(TagLibrary.SendTag, (SendEmail ? "yes" : "no"));
            writer.WriteEndElement();

            writer.WriteStartElement("Sms");
            writer.WriteAttributeString(TagLibrary.SendTag, (SendSms ? "yes" : "no"));
            writer.WriteEndElement();

            writer.WriteStartElement("Smartphone");
            writer.WriteAttributeString(TagLibrary.SendTag, (SendSmartphone ? "yes" : "no"));
            writer.WriteEndElement();

            writer.WriteStartElement("SocialMedia");
            writer.WriteAttributeString(TagLibrary.SendTag, (SendSocialMedia ? "yes" : "no"));
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads until the reader has no more nodes, so it consumes everything left in the reader.
        /// Elements are matched by name only, whatever their depth.
        /// </summary>
        public static AlertSite Deserialize(System.Xml.XmlReader reader)
        {
            bool isSendEmail = false;
            bool isSendSms = false;
            bool isSendSmartphone = false;
            bool isSendSocialMedia = false;
            // A missing attribute leaves these defaults in place: id 0 and every channel off.
            int siteId = 0;

            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Site":
                                // A later Site element overwrites the id. A value that is not an
                                // integer throws, is logged below, and leaves the previous id in
                                // place.
                                if (reader.MoveToAttribute("Id"))
                                    siteId = reader.ReadContentAsInt();
                                break;

                            case "E-mail":
                                if (reader.MoveToAttribute(TagLibrary.SendTag))
                                {
                                    String sendEmail = reader.ReadContentAsString();
                                    // The check is case-insensitive, so "YES" or "Yes" turns the
                                    // channel on, while "no", "true" or an empty value leaves it
                                    // off. A flag is only ever set to true here, so once on it
                                    // stays on for the rest of the read.
                                    if (!string.IsNullOrEmpty(sendEmail) && sendEmail.ToLower().Equals("yes"))
                                        isSendEmail = true;
                                }
                                break;

                            case "Sms":
                                if (reader.MoveToAttribute(TagLibrary.SendTag))
                                {
                                    String sendSms = reader.ReadContentAsString();
                                    if (!string.IsNullOrEmpty(sendSms) && sendSms.ToLower().Equals("yes"))
                                        isSendSms = true;
                                }
                                break;

                            case "Smartphone":
                                if (reader.MoveToAttribute(TagLibrary.SendTag))
                                {
                                    String sendSmartphone = reader.ReadContentAsString();
                                    if (!string.IsNullOrEmpty(sendSmartphone) && sendSmartphone.ToLower().Equals("yes"))
                                        isSendSmartphone = true;
                                }
                                break;

                            case "SocialMedia":
                                if (reader.MoveToAttribute(TagLibrary.SendTag))
                                {
                                    String sendSocialMedia = reader.ReadContentAsString();
                                    if (!string.IsNullOrEmpty(sendSocialMedia) && sendSocialMedia.ToLower().Equals("yes"))
                                        isSendSocialMedia = true;
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are handled per node: the error is logged and reading continues
                    // with the next node instead of abandoning the site.
                    Logger.LogException(ex);
                }
            }
            return new AlertSite(siteId, isSendEmail, isSendSms, isSendSmartphone, isSendSocialMedia);
        }

    }

}
