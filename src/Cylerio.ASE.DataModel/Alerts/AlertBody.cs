/*
 * Holds an alert's body as an external source string or an internal message body item, with a flag
 * saying which one is in use. It reads and writes the body as ESource and ISource XML elements.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
    /// <summary>
    /// The body of an alert: an external source (a file) or an internal one (a MessageBodyItem)
    /// </summary>
    [ComVisible(false)]
    public class AlertBody : IAlertBody
    {
        public bool IsISource { get; set; }

        public string ESource { get; set; }

        public MessageBodyItem SourceMessageBodyItem { get; set; }

        public AlertBody()
        {
        }

        public AlertBody(string eSource, bool isISource, MessageBodyItem sourceMessageBodyItem)
        {
            ESource = eSource;
            IsISource = isISource;
            SourceMessageBodyItem = sourceMessageBodyItem;
        }

        /// <summary>
        /// Without an external source the message body item is the source
        /// </summary>
        public AlertBody(string source, MessageBodyItem sourceMessageBodyItem)
            : this(source, String.IsNullOrEmpty(source) && sourceMessageBodyItem != null, sourceMessageBodyItem)
        {
        }

        /// <summary>
        /// Reads every node up to the reader's end. An ISource element marks the body internal and
        /// hands its subtree to MessageBodyItem.Deserialize. Text or CDATA that follows an ESource
        /// start tag becomes ESource.
        /// </summary>
        public static AlertBody Deserialize(XmlReader reader)
        {
            string tagName = null;
            var alertBody = new AlertBody();
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // tagName keeps the last element name, because a text value arrives as a
                        // separate node after its element.
                        tagName = reader.Name;
                        if (tagName == "ISource")
                        {
                            alertBody.IsISource = true;
                            alertBody.SourceMessageBodyItem = MessageBodyItem.Deserialize(reader.ReadSubtree());
                        }
                    }
                    else if ((reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA) && tagName == "ESource")
                    {
                        alertBody.ESource = reader.Value;
                    }
                }
                catch (Exception ex)
                {
                    // A failing node is logged and reading goes on, so a partly read body is still
                    // returned.
                    Logger.LogException(ex);
                }
            }
            return alertBody;
        }

        public virtual void Serialize(ref XmlWriter writer)
        {
            if (!String.IsNullOrEmpty(ESource))
            {
                writer.WriteElementString("ESource", ESource);
            }
            // ISource is written only when the flag is set and the item exists. An empty ESource
            // is also left out, so a body with neither writes nothing.
            if (IsISource && SourceMessageBodyItem != null)
            {
                writer.WriteStartElement("ISource");
                SourceMessageBodyItem.Serialize(ref writer, true);
                writer.WriteEndElement();
            }
        }
    }
}
