namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Cylerio.ASE.DataModel.Communication;
    using Cylerio.ASE.DataModel.Configuration;
    using Cylerio.CommonLibrary.Logging;

    /// <summary>
    /// Contains methods for template actions
    /// </summary>
    [ComVisible(false)]
    public class TemplateMessageLibrary
    {
        /// <summary>
        /// Used for create template messages
        /// </summary>
        public const string CreateTemplateTag = "CreateTemplate";

        /// <summary>
        /// New for ASE 2010 R3: Delete templates either from a solution or a global resource group;
        /// </summary>
        public const string DeleteTemplatesTag = "DeleteTemplates";

        /// <summary>
        /// Used for update template messages
        /// </summary>
        public const string UpdateTemplateTag = "UpdateTemplate";

        /// <summary>
        /// Used for get template messages
        /// </summary>
        public const string GetTemplatesTag = "GetTemplates";

        /// <summary>
        /// Used for get all templates of the selected ASE Server
        /// </summary>
        public const string GetAvailableTemplatesTag = "GetAvailableTemplatesTag";

        /// <summary>
        /// GetTemplatesByASEServersMessageTag
        /// </summary>
        public const string GetTemplatesByAseServersTag = "GetTemplatesByASEServersTag";

        /// <summary>
        /// Used for templates list changed messages
        /// </summary>
        public const string TemplateListChangedTag = "TemplateListChanged";

        public static Message CreateCreateTemplateMessage(string serverId, string messageId, Template template)
        {
            System.Xml.XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, CreateTemplateTag);
            System.Xml.XmlDocument doc = messageElement.OwnerDocument;

            // The template is serialized against the message's own document because
            // XmlNode.AppendChild rejects a node created by another XmlDocument. When
            // SerializeObject returns null the request is still built, with no template element.
            System.Xml.XmlElement templateDoc = template.SerializeObject(doc);
            if (templateDoc != null)
            {
                messageElement.AppendChild(templateDoc);
            }

            // InnerXml returns the whole document text, root message element included, and that
            // text becomes the message payload.
            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// The answer always reports Ok. The new id follows the error info as an "Id" element, so
        /// templateId 42 gives &lt;Id&gt;42&lt;/Id&gt;.
        /// </summary>
        public static Message CreateCreateTemplateAnswer(string serverId, string messageId, int templateId)
        {
            System.Xml.XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, CreateTemplateTag);
            System.Xml.XmlDocument doc = messageElement.OwnerDocument;

            // answerinformation occurs only one time
            StandardAnswerMessage.AddErrorInfo(messageElement, AnswerResult.Ok, null);

            // create element with templateId
            System.Xml.XmlElement templateIdElem = doc.CreateElement("Id");
            templateIdElem.InnerText = templateId.ToString();
            messageElement.AppendChild(templateIdElem);

            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// Every child element is deserialized regardless of its name, and null results are
        /// dropped. Cast throws InvalidCastException on a text or comment child, so the element
        /// must contain elements only.
        /// </summary>
        public static void GetCreateTemplatesData(System.Xml.XmlElement element, out List<Template> templates)
        {
            // ReSharper disable RedundantEnumerableCastCall
            templates = element.Cast<System.Xml.XmlElement>().Select(Template.DeSerializeObject).Where(template => template != null).ToList();

            // ReSharper restore RedundantEnumerableCastCall
        }

        /// <summary>
        /// Writes one "Id" element per entry in list order, keeping duplicates. A null or empty
        /// list produces a request with no Id elements.
        /// </summary>
        public static Message CreateDeleteTemplatesMessage(string serverId, string messageId, IList<int> idList)
        {
            // create resMessage           
            System.Xml.XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, DeleteTemplatesTag);
            System.Xml.XmlDocument doc = messageElement.OwnerDocument;

            if (idList != null && idList.Count > 0)
            {
                foreach (int id in idList)
                {
                    System.Xml.XmlElement idElem = doc.CreateElement("Id");
                    idElem.InnerText = id.ToString();
                    messageElement.AppendChild(idElem);
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateDeleteTemplatesAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Children not named "Id" are skipped. Text that does not parse as an int still adds an
        /// entry, because TryParse leaves 0: &lt;Id&gt;abc&lt;/Id&gt; yields 0. The foreach casts
        /// every child to XmlElement, so a text child throws InvalidCastException.
        /// </summary>
        public static void GetDeleteTemplatesData(System.Xml.XmlElement element, out IList<int> idList)
        {
            idList = new List<int>();
            foreach (System.Xml.XmlElement child in element)
            {
                if (child.Name != "Id")
                {
                    continue;
                }

                int result;
                int.TryParse(child.InnerText, out result);
                idList.Add(result);
            }
        }

        public static Message CreateUpdateTemplateMessage(string serverId, string messageId, Template template)
        {
            System.Xml.XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, UpdateTemplateTag);
            System.Xml.XmlDocument doc = messageElement.OwnerDocument;

            System.Xml.XmlElement templateDoc = template.SerializeObject(doc);
            if (templateDoc != null)
            {
                messageElement.AppendChild(templateDoc);
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateUpdateTemplateAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Same rules as GetCreateTemplatesData: all child elements are read, nulls are dropped,
        /// and the input must contain elements only.
        /// </summary>
        public static void GetUpdateTemplatesData(System.Xml.XmlElement element, out List<Template> templates)
        {
            // ReSharper disable RedundantEnumerableCastCall
            templates = element.Cast<System.Xml.XmlElement>().Select(Template.DeSerializeObject).Where(template => template != null).ToList();

            // ReSharper restore RedundantEnumerableCastCall
        }

        /// <summary>
        /// Creates a get template message. This message can contain ids no template ids, if the id list is null
        /// all templates of the target server will be delivered.
        /// </summary>
        /// <param name="serverId">The target server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="idList">The id list.</param>
        public static Message CreateGetTemplatesMessage(string serverId, string messageId, IList<int> idList)
        {
            // A null list and an empty list both produce a request with no Id elements, so the
            // receiver cannot tell them apart; GetGetData returns an empty list for both.
            return CreateGetMessage(serverId, messageId, idList, GetTemplatesTag);
        }

        public static Message CreateGetTemplatesAnswer(string serverId, string messageId, List<Template> list)
        {
            return CreateGetAnswer(serverId, messageId, list, GetTemplatesTag);
        }

        public static void GetGetTemplatesData(System.Xml.XmlElement element, out IList<int> idList)
        {
            GetGetData(element, out idList);
        }

        /// <summary>
        /// Creates a get available templates message.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="serverNameIdList">All template server names to filter by.</param>
        /// <returns>a get templates messages object</returns>
        public static Message CreateGetAvailableTemplatesMessage(string serverId, string messageId, IList<int> serverNameIdList)
        {
            return CreateGetMessage(serverId, messageId, serverNameIdList, GetAvailableTemplatesTag);
        }

        /// <summary>
        /// Creates a get availabletemplates answer.
        /// </summary>
        /// <param name="serverId">The sender server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="list">The list of templates as result of the request.</param>
        /// <returns>a get templates answer message object</returns>
        public static Message CreateGetAvailableTemplatesAnswer(string serverId, string messageId, List<Template> list)
        {
            return CreateGetAnswer(serverId, messageId, list, GetAvailableTemplatesTag);
        }

        /// <summary>
        /// Gets the data of a get available templates message.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="serverNameIdList">The server name id list.</param>
        public static void GetGetAvailableTemplatesData(System.Xml.XmlElement element, out IList<int> serverNameIdList)
        {
            GetGetData(element, out serverNameIdList);
        }

        /// <summary>
        /// New for ASE 2010 R3: Creates a get TemplatesbyASEServers message.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="serverNameIdList">All template server names to filter by.</param>
        /// <returns>a get templates messages object</returns>
        public static Message CreateGetTemplatesByAseServersMessage(string serverId, string messageId, IList<int> serverNameIdList)
        {
            return CreateGetMessage(serverId, messageId, serverNameIdList, GetTemplatesByAseServersTag);
        }

        /// <summary>
        /// New for ASE 2010 R3:Creates a get templates by ASE Servers answer.
        /// </summary>
        /// <param name="serverId">The sender server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="list">The list of templates as result of the request.</param>
        /// <returns>a get templates answer message object</returns>
        public static Message CreateGetTemplatesByAseServersAnswer(string serverId, string messageId, List<Template> list)
        {
            return CreateGetAnswer(serverId, messageId, list, GetTemplatesByAseServersTag);
        }

        /// <summary>
        /// New for ASE 2010 R3: Gets the data of a get templates by ASE Servers message.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="serverNameIdList">The server name id list.</param>
        public static void GetGetTemplatesByAseServersData(System.Xml.XmlElement element, out IList<int> serverNameIdList)
        {
            GetGetData(element, out serverNameIdList);
        }

        /// <summary>
        /// Only ItemAdded, ItemChanged, ItemDeleted and Reset are mapped. Any other
        /// ListChangedType, such as ItemMoved, yields a message with no type element and no
        /// templates, which GetTemplateListChangedData reads back as Reset with an empty list.
        /// </summary>
        public static Message CreateTemplateListChangedMessage(string serverId, string messageId, List<Template> templateList, ListChangedType type)
        {
            // create message with specified type
            System.Xml.XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, TemplateListChangedTag);
            System.Xml.XmlDocument doc = messageElement.OwnerDocument;
            System.Xml.XmlElement typeElem = null;

            switch (type)
            {
                    #pragma warning disable 1522
                    // #ControlFlow     Necessary to use because .net types are used
                case ListChangedType.ItemAdded:
                    typeElem = doc.CreateElement("Added");
                    break;
                case ListChangedType.ItemChanged:
                    typeElem = doc.CreateElement("Changed");
                    break;
                case ListChangedType.ItemDeleted:
                    // ItemDeleted travels as "Removed", and GetTemplateListChangedData maps that
                    // name back to ItemDeleted.
                    typeElem = doc.CreateElement("Removed");
                    break;
                case ListChangedType.Reset:
                    typeElem = doc.CreateElement("Reset");
                    break;
                    #pragma warning restore 1522
            }

            if (typeElem != null)
            {
                messageElement.AppendChild(typeElem);

                // fill with informations
                if (templateList != null)
                {
                    foreach (Template template in templateList)
                    {
                        // Null entries, and templates whose serialization returns null, are left
                        // out, so the message may carry fewer templates than the list.
                        if (template == null)
                        {
                            continue;
                        }

                        System.Xml.XmlElement templateElem = template.SerializeObject(doc);
                        if (templateElem != null)
                        {
                            typeElem.AppendChild(templateElem);
                        }
                    }
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateTemplateListChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// type starts as Reset, so an element with no children reads as Reset with no templates.
        /// </summary>
        public static void GetTemplateListChangedData(System.Xml.XmlElement element, out List<Template> templates, out ListChangedType type)
        {
            templates = new List<Template>();
            type = ListChangedType.Reset;
            foreach (System.Xml.XmlElement child in element)
            {
                // ReSharper disable RedundantEnumerableCastCall
                templates.AddRange(child.Cast<System.Xml.XmlElement>().Select(Template.DeSerializeObject).Where(template => template != null));

                // ReSharper restore RedundantEnumerableCastCall
                if (child.Name == "Added")
                {
                    type = ListChangedType.ItemAdded;
                }
                else if (child.Name == "Removed")
                {
                    type = ListChangedType.ItemDeleted;
                }
                else if (child.Name == "Changed")
                {
                    type = ListChangedType.ItemChanged;
                }
                else if (child.Name == "Reset")
                {
                    type = ListChangedType.Reset;
                }
                else
                {
                    // An unknown name keeps the type found so far.
                    Logger.LogInformation("Unknown list changed type encountered: " + child.Name, "TemplateMessageLibrary", "GetTemplateListChangedData");
                }
            }
        }

        #region Common methods

        /// <summary>
        /// Callers can pass an IList&lt;int&gt; because IList&lt;T&gt; implements
        /// ICollection&lt;T&gt;.
        /// </summary>
        private static Message CreateGetMessage(string serverId, string messageId, ICollection<int> list, string messageName)
        {
            // create get message
            System.Xml.XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, messageName);
            System.Xml.XmlDocument doc = messageElement.OwnerDocument;

            // fill with informations
            if (list != null && list.Count > 0)
            {
                foreach (int id in list)
                {
                    System.Xml.XmlElement idElem = doc.CreateElement("Id");
                    idElem.InnerText = id.ToString();
                    messageElement.AppendChild(idElem);
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// The Ok error info is added exactly once, before any template, so an answer with no
        /// templates still carries it.
        /// </summary>
        private static Message CreateGetAnswer(string serverId, string messageId, ICollection<Template> list, string messageName)
        {
            // create resMessage
            System.Xml.XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, messageName);
            System.Xml.XmlDocument doc = messageElement.OwnerDocument;

            // answerinformation occurs only one time
            StandardAnswerMessage.AddErrorInfo(messageElement, AnswerResult.Ok, null);
            if (list != null && list.Count > 0)
            {
                // fill with informations
                foreach (Template template in list)
                {
                    System.Xml.XmlElement templateElem = template.SerializeObject(doc);
                    if (templateElem != null)
                    {
                        messageElement.AppendChild(templateElem);
                    }
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// Takes IEnumerable so that an XmlElement can be passed as its sequence of child nodes.
        /// Only "Id" children count, and unparsable text adds 0. A non-element child makes Cast
        /// throw InvalidCastException.
        /// </summary>
        private static void GetGetData(System.Collections.IEnumerable element, out IList<int> list)
        {
            list = new List<int>();
            // ReSharper disable RedundantEnumerableCastCall
            // ReSharper disable LoopCanBeConvertedToQuery
            foreach (System.Xml.XmlElement child in element.Cast<System.Xml.XmlElement>().Where(child => child.Name == "Id"))

            // ReSharper restore LoopCanBeConvertedToQuery
            // ReSharper restore RedundantEnumerableCastCall
            {
                int result;
                int.TryParse(child.InnerText, out result);
                list.Add(result);
            }
        }

        #endregion
    }
}
