using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
    /// <summary>
    /// Social media specific body of message
    /// </summary>
    [ComVisible(false)]
    public class SocialMediaAlertBody
    {
        // id of the published message
        public string TwitterId;

        public SocialMediaAlertBody(string twitterId)
        {
            TwitterId = twitterId;
        }

        /// <summary>
        /// Deserialize social media specific object body of the alert
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static SocialMediaAlertBody Deserialize(XmlReader reader)
        {
            string name = null;
            string twitterId = null;
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        name = reader.Name;
                    }
                    else if (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text)
                    {
                        switch (name)
                        {
                            case "TwitterId":
                                // With several TwitterId elements, the last one wins.
                                twitterId = reader.Value;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            // Always returns an object. TwitterId is null when the element is missing.
            return new SocialMediaAlertBody(twitterId);
        }


        /// <summary>
        /// Serialize social media specific object body of the alert
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(ref XmlWriter writer)
        {
            // Writes no wrapping element, so the caller supplies the enclosing one. A null
            // TwitterId gives an empty element, which reads back as null.
            writer.WriteElementString("TwitterId", TwitterId);
        }
    }
}
