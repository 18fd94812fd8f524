namespace Cylerio.ASE.DataModel.Alerts
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Xml;

	using DataModel.Alerts.Content;
	using DataModel.Alerts.Location;
	using Configuration;

	using Cylerio.ASE.CommonLibrary;
	using Cylerio.ASE.DataModel.DataObject;
	using Cylerio.CommonLibrary.Logging;

	/// <summary>
	/// EmailMessage class represents a class that contains all the properties of an email message that is send to the server.
	/// </summary>
	[ComVisible(false)]
	public class EmailMessage : AlertMessageBase, IEmailMessage
	{
		/// <summary>
		/// Gets or sets the site Id of an message send for a specific site
		/// </summary>		
		public int SiteId { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailMessage"/> class.
		/// </summary>
		public EmailMessage()
		{
			// Only the other constructor restricts Program to AS or MS. This one, used by
			// Deserialize, sets All.
			Program = ProgramType.All;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailMessage"/> class.
		/// </summary>
		/// <param name="messageId">The message id.</param>
		/// <param name="siteId">The site id.</param>
		/// <param name="programType">The program type.</param>
		public EmailMessage(string messageId, int siteId, ProgramType programType): base(-1,messageId)
		{
			SiteId = siteId;
			Program = programType;

			// The check runs after the fields are set. Any program type other than AS or MS
			// throws.
			if(programType != ProgramType.AS && programType != ProgramType.MS)
			{
				throw new ArgumentException("Program Type " + programType + " is not valid.");
			}
		}

		#region De/Serialization
		/// <summary>
		/// Reads the language item.
		/// </summary>
		/// <param name="xmlReader">The XML reader.</param>
		protected override void ReadXmlElement(XmlReader xmlReader)
		{
			string name = xmlReader.Name;

			switch (name)
			{
				case "LanguageItem":
					// Every LanguageItem element is added. Unlike AddLanguageItem, duplicates for
					// the same country and language are all kept.
					var emailLanguageItem = new EmailMessageLanguageItem();
					emailLanguageItem.Deserialize(xmlReader.ReadSubtree());
					LanguageItemList.Add(emailLanguageItem);
					break;
			}
		}

		protected override void ReadXmlElementInnerText(XmlReader xmlReader, string elementName)
		{
			switch (elementName)
			{
				case "SiteId":
					// XmlConvert.ToInt32 throws FormatException on text that is not an integer.
					SiteId = XmlConvert.ToInt32(xmlReader.Value);
					break;
				case "ProgramType":
					Program = ProgramTypeConvertor.ToEnum(xmlReader.Value);
					break;
			}
		}

		#region Public Methods
		/// <summary>
		/// Adds an EmailMessageLanguageItem, replacing an existing item for the same country and language
		/// </summary>
		/// <param name="countryCode">The country code.</param>
		/// <param name="languageCode">The language code.</param>
		/// <param name="subject">The subject.</param>
		/// <param name="body">The body.</param>
		/// <returns>True if succesful, otherwise False</returns>
		public bool AddLanguageItem(string countryCode, string languageCode, string subject, string body)
		{
			subject = Convertor.TrimPhpDotNetUtf8(subject);
            body = Convertor.TrimPhpDotNetUtf8(body);

			var item = new EmailMessageLanguageItem(countryCode, languageCode, subject, body);
			// Any existing item for the same codes is removed before the new one is added, so
			// adding again replaces it. The result is always true.
			var oldItem = GetLanguageItem(item.CountryCode, item.LanguageCode);

            if(oldItem != null)
				LanguageItemList.Remove(oldItem);

            LanguageItemList.Add(item);
			return true;
		}

		/// <summary>
		/// Sets the gis information.
		/// </summary>
		/// <param name="gisInformation">The gis information.</param>
		/// <returns></returns>
		public bool SetGisInformation(IGis gisInformation)
		{
			// An IGis that is not a Gis makes GisItem null, and the method still returns true.
			GisItem = gisInformation as Gis;
			return true;
		}

		/// <summary>
		/// Serialize an EmailMessage.
		/// </summary>
		/// <param name="xmlWriter">The XMLWriter to which we will serialize the email.</param>
		public void SerializeObject(XmlWriter xmlWriter)
		{
			try
			{                
                xmlWriter.WriteStartElement("EmailMessage");
                xmlWriter.WriteAttributeString("Id", MessageId);
				
				// Alert Server ObjectID 
                xmlWriter.WriteElementString("SiteId", SiteId.ToString());
                xmlWriter.WriteElementString("ProgramType", ProgramTypeConvertor.ToString(Program));

                // Language Items
				foreach(EmailMessageLanguageItem languageItem in LanguageItemList)
				{
					languageItem.Serialize(xmlWriter);
				}

				// GIS Information
				if(GisItem != null)
				{
					GisItem.Serialize(ref xmlWriter);
				}

                // End Element
                xmlWriter.WriteEndElement();
			}
			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown, so a caller cannot tell a partial write
				// from a full one.
				Logger.LogException(ex);
			}
		}

		/// <summary>
		/// Deserialize a EmailMessage from XML.
		/// </summary>
		/// <param name="reader">The XMLReader which serialize the EmailMessage.</param>
		/// <returns>A EmailMessage if successful, otherwise null.</returns>
		public static EmailMessage Deserialize(XmlReader reader)
		{
			EmailMessage message = null;

			try
			{
				// Parse the file and display each of the nodes.
				while (reader.Read())
				{
					try
					{
						switch (reader.Name)
						{
							// Email Message
							case "EmailMessage":
								// ReadOuterXml consumes the whole element and moves the reader
								// past it. Only XmlSource is set here. If there are several
								// EmailMessage elements, the last one wins.
								var sourceXml = reader.ReadOuterXml();
								message = new EmailMessage {XmlSource = sourceXml};
								break;
						}
					}
					catch (Exception ex)
					{
						Logger.LogException(ex);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}

			return message;
		}
		#endregion

		#endregion

		#region IAlertOutput members

		public override void ParseOutputs()
		{
			// Only the e-mail output is parsed for this message type.
			ParseOutput(OutputEmail, OutputType.Email);
		}

		#endregion
        #region Build Messages

        /// <summary>
        /// Builds SMS messages out of the appointed outputs
        /// </summary>
        public override void BuildSmsMessages()
        {
            
        }

		/// <summary>
		/// Builds Smartphone messages out of the appointed outputs
		/// </summary>
		public override void BuildSmartphoneMessages(SmartphoneConfigSettings smartphoneConfigSettings)
		{
		    
		}

        /// <summary>
        /// Builds email messages out of the appointed outputs
        /// </summary>
        public override void BuildEmailMessages(List<DomainEmailSettings> domainEmailSettings, int? defaultDomainEmailSettingsId, ConfigurationSettings configurationSettings)
        {
			BuildEmailMessages(domainEmailSettings, defaultDomainEmailSettingsId, configurationSettings, MessageType.Email);
        }
        #endregion
    }
}
