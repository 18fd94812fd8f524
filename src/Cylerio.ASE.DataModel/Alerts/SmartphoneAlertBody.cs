/*
 * Holds an alert body with per-platform push payloads and converts it to and from XML. Serialize
 * writes the base fields and then one element per non-empty payload.
 * DeserializeSmartphoneAlertBody reads the same element names back into the SmartphonePayLoads
 * dictionary, keyed by SmartphoneKind. The payload element names in both methods must match for a
 * body to survive a round trip.
 */
namespace Cylerio.ASE.DataModel.Alerts
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Xml;
    using Cylerio.ASE.DataModel.Smartphones;
    using Cylerio.CommonLibrary.Logging;
    #endregion

    [ComVisible(false)]
    public class SmartphoneAlertBody : AlertBody
    {
        public SmartphoneAlertBody(string eSource, bool isISource, MessageBodyItem sourceMessageBodyItem)
            : base(eSource, isISource, sourceMessageBodyItem)
        { }
        public SmartphoneAlertBody(string source, MessageBodyItem sourceMessageBodyItem)
            : base(source, sourceMessageBodyItem)
        { }
        public SmartphoneAlertBody()
        { }

        /// <summary>
        /// Reads every remaining node of the reader and remembers the latest element name. The next
        /// text or CDATA node goes to the field that name selects. A failure on one node is logged
        /// and reading continues, so a bad node yields a partly filled body rather than an
        /// exception.
        /// </summary>
        public static SmartphoneAlertBody DeserializeSmartphoneAlertBody(XmlReader reader)
        {
            string tagName = null;
            SmartphoneAlertBody smartphoneAlertBody = new SmartphoneAlertBody();
            while (reader.Read())
            {
                try
                {
                    XmlNodeType nType = reader.NodeType;
                    if (nType == XmlNodeType.Element)
                    {
                        tagName = reader.Name;
                        // ISource has structured content, so its whole subtree goes to
                        // MessageBodyItem.Deserialize instead of to the text switch below.
                        if (tagName == "ISource")
                        {
                            smartphoneAlertBody.IsISource = true;
                            smartphoneAlertBody.SourceMessageBodyItem = MessageBodyItem.Deserialize(reader.ReadSubtree());
                        }
                    }
                    else if ((nType == XmlNodeType.Text) || (nType == XmlNodeType.CDATA))
                    {
                        switch (tagName)
                        {
                            case "ESource":
                                smartphoneAlertBody.ESource = reader.Value;
                                break;
                            case "IphonePayload":
                                // The indexer overwrites, so if a payload element appears twice,
                                // the last text wins.
                                smartphoneAlertBody._smartphonePayLoads[SmartphoneKind.Iphone] = reader.Value;
                                break;
                            case "AndroidPayload":
                                smartphoneAlertBody._smartphonePayLoads[SmartphoneKind.Android] = reader.Value;
                                break;
                            case "WindowsAppPayload":
                                smartphoneAlertBody._smartphonePayLoads[SmartphoneKind.WindowsApp] = reader.Value;
                                break;
                            case "WindowsPhonePayload":
                                smartphoneAlertBody._smartphonePayLoads[SmartphoneKind.WindowsPhone] = reader.Value;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
            return smartphoneAlertBody;
        }

        /// <summary>
        /// This dictionary is readonly and exposed directly by SmartphonePayLoads, so callers set
        /// payloads by adding to this same instance.
        /// </summary>
        private readonly Dictionary<SmartphoneKind, string> _smartphonePayLoads = new Dictionary<SmartphoneKind, string>();
        public Dictionary<SmartphoneKind, string> SmartphonePayLoads
        {
            get
            {
                return _smartphonePayLoads;
            }
        }
    
        public override void Serialize(ref XmlWriter writer)
        {
            base.Serialize(ref writer);
            string payLoad;
            // For a missing kind, TryGetValue leaves payLoad null, which the IsNullOrEmpty check
            // then skips. The same variable is reused for each kind, and the kinds are written in
            // this fixed order.
            SmartphonePayLoads.TryGetValue(SmartphoneKind.Iphone, out payLoad);
            if (!String.IsNullOrEmpty(payLoad))
            {
                writer.WriteElementString("IphonePayload", payLoad);
            }
            SmartphonePayLoads.TryGetValue(SmartphoneKind.Android, out payLoad);
            if (!String.IsNullOrEmpty(payLoad))
            {
                writer.WriteElementString("AndroidPayload", payLoad);
            }
            SmartphonePayLoads.TryGetValue(SmartphoneKind.WindowsApp, out payLoad);
            if (!String.IsNullOrEmpty(payLoad))
            {
                writer.WriteElementString("WindowsAppPayload", payLoad);
            }
            SmartphonePayLoads.TryGetValue(SmartphoneKind.WindowsPhone, out payLoad);
            if (!String.IsNullOrEmpty(payLoad))
            {
                writer.WriteElementString("WindowsPhonePayload", payLoad);
            }
        }
    }
}
