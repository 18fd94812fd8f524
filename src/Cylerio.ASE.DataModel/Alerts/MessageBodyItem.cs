/*
 * Holds one item of an alert's message body: a title, link, description, date and a list of
 * images, and moves it to and from XML. Deserialize walks the reader node by node and remembers
 * the name of the last element it opened. Each following text or CDATA node goes to the field
 * named by that element. Serialize writes the same element names. An image's source can be written
 * as an attribute or as CDATA content, and Deserialize accepts either form, so both shapes
 * round-trip.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class MessageBodyItem : IMessageBodyItem
	{
		private string title;
		private string link;
		private string description;
		/// <summary>
		/// Created once in the parameterless constructor and never replaced; the full constructor
		/// chains to that one so the list exists before the optional image is added.
		/// </summary>
		private readonly List<AlertImage> imageList;
		private DateTime date;


		public MessageBodyItem()
		{
			imageList = new List<AlertImage>();
		}

		public MessageBodyItem(string title, string link, string description, DateTime date, AlertImage image)
			: this()
		{
			this.title = title;
			this.link = link;
			this.description = description;
			this.date = date;

			// A null image leaves the item with an empty image list rather than a null entry.
			if (image != null)
			{
				imageList.Add(image);
			}
		}

		public string Title { get { return title; } }

		public string Link { get { return link; } }

		public string Description { get { return description; } }

		/// <summary>
		/// Returns the live list, so a caller that adds or removes entries changes this item
		/// directly.
		/// </summary>
		public List<AlertImage> ImageList { get { return imageList; } }

		public DateTime Date { get { return date; } }

		/// <summary>
		/// Trims the source first, then replaces the source of the first image whose Id matches. If
		/// no Id matches, it appends a new image. Both paths return true, so the result carries no
		/// information about which happened.
		/// </summary>
		public bool AddImage(int id, string imageSource)
		{
            imageSource = Convertor.TrimPhpDotNetUtf8(imageSource);

			foreach (var image in ImageList)
			{
				if (image.Id == id)
				{
					image.Source = imageSource;
					return true;
				}
			}

			ImageList.Add(new AlertImage(id,imageSource));

			return true;
		}

	    /// <summary>
	    /// Keeps calling reader.Read until the reader has no more nodes, so it consumes everything
	    /// after the current position and not just one item's subtree. An exception thrown while
	    /// handling a node is logged and the loop moves on to the next node.
	    /// </summary>
	    public static MessageBodyItem Deserialize(XmlReader reader)
        {
            var messageBodyItem = new MessageBodyItem();
            // The last element name seen. Text nodes are assigned by this name, so the text of an
            // unrecognised element is ignored.
            string readingItem = null;
            AlertImage alertImage = null;

            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        readingItem = reader.Name;

                        if (reader.Name == "Image")
                        {
                            // The image is reset before its attributes are read. If the Id
                            // attribute fails to parse, the exception leaves this null and the
                            // element's text is dropped.
                            alertImage = null;
                            int imageID = 0;
                            string imageSource = null;

                            if(reader.HasAttributes)
                            {
                                while(reader.MoveToNextAttribute())
                                {
                                    switch(reader.Name)
                                    {
                                        case "Id":
                                            imageID = reader.ReadContentAsInt();
                                            break;
                                        case "Source":
                                            imageSource = reader.ReadContentAsString();
                                            break;
                                    }
                                }
                            }

                            // An image whose Id is missing or not positive is not added. Example:
                            // Image Id="0" is skipped, and its CDATA finds alertImage null and is
                            // ignored.
                            if(imageID > 0)
                            {
                                alertImage = new AlertImage(imageID, imageSource);
                                messageBodyItem.imageList.Add(alertImage);
                            }
                            else
                            {
                                alertImage = null;
                            }
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text)
                    {
                        switch (readingItem)
                        {
                            case "Title":
                                messageBodyItem.title = reader.Value;
                                break;
                            case "Link":
                                messageBodyItem.link = reader.Value;
                                break;
                            case "Description":
                                messageBodyItem.description = reader.Value;
                                break;
                            case "Date":
                                // TryParse leaves date at DateTime.MinValue when the text does not
                                // parse, and that value is still stored.
                                if (reader.Value != null)
                                {
                                    DateTime date;
                                    DateTime.TryParse(reader.Value, out date);
                                    messageBodyItem.date = date;
                                }
                                break;
                            // Text inside an Image element overwrites any Source attribute. For
                            // example, Id="3" Source="a" with CDATA "b" ends with source "b".
                            case "Image":
                                if(alertImage != null)
                                {
                                    alertImage.Source = reader.Value;
                                }
                                break;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
            }

            return messageBodyItem;
        }

		/// <summary>
		/// Writes only child elements, so the caller must already have opened the enclosing
		/// element. When isAlertImage is true the source goes into a Source attribute; otherwise it
		/// becomes the Image element's CDATA content.
		/// </summary>
		public void Serialize(ref XmlWriter writer, bool isAlertImage)
		{
		    writer.WriteStartElement("Title");
            writer.WriteCData(title);
            writer.WriteEndElement();

            writer.WriteStartElement("Link");
            writer.WriteCData(link);
            writer.WriteEndElement();

            writer.WriteStartElement("Description");
            writer.WriteCData(description);
            writer.WriteEndElement();

            // XmlConvert writes the date in UTC form, unlike the other fields, which are CDATA.
            writer.WriteElementString("Date",XmlConvert.ToString(date,XmlDateTimeSerializationMode.Utc));

            writer.WriteStartElement("Images");

            foreach (var alertImage in imageList)
            {
                writer.WriteStartElement("Image");
                writer.WriteAttributeString("Id",alertImage.Id.ToString());

                if (isAlertImage)
                {
                    writer.WriteAttributeString("Source", alertImage.Source);
                }
                else
                {
                    writer.WriteCData(alertImage.Source);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
		}
	}
}
