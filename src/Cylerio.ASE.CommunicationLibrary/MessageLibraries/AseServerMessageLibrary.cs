using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
	/// <summary>
	/// This class is used to create and analyze messages for the configuration interface
	/// </summary>
	[ComVisible(false)]
	public class AseServerMessageLibrary
	{
		#region tag constants
		/// <summary>
		/// Create ASEServer message tag
		/// </summary>
		public const string CreateAseServerTag = "CreateASEServer";

		/// <summary>
		/// Delete ASE servers message tag
		/// </summary>
		public const string DeleteAseServersTag = "DeleteASEServers";

		/// <summary>
		/// Update ASE servers message tag
		/// </summary>
		public const string UpdateAseServersTag = "UpdateASEServers";
		
		/// <summary>
		/// Get ASE servers message tag
		/// </summary>
		public const string GetAseServersTag = "GetASEServers";
		
		/// <summary>
		/// Get ASE servers by name message tag
		/// </summary>
		public const string GetAseServersByNameTag = "GetASEServersByName";

		/// <summary>
		/// Get available ASE servers message tag
		/// </summary>
		public const string GetAvailableAseServersTag = "GetAvailableASEServers";
		
		/// <summary>
		/// ASE server list changed message tag 
		/// </summary>
		public const string AseServerListChangedTag = "ASEServerListChanged";
		
		/// <summary>
		/// Create backup ASE server message tag
		/// </summary>
		public const string CreateBackupAseServerTag = "CreateBackupASEServer";
		
		/// <summary>
		/// Create backup ASE servers message tag
		/// </summary>
		public const string CreateBackupAseServersTag = "CreateBackupASEServers";
		
		/// <summary>
		/// Delete backup ASE servers message tag
		/// </summary>
		public const string DeleteBackupAseServersTag = "DeleteBackupASEServers";
		
		/// <summary>
		/// Delete backup ASE servers by ASE servers message tag
		/// </summary>
		public const string DeleteBackupAseServersByAseServersTag = "DeleteBackupASEServersByASEServers";
		
		/// <summary>
		/// Delete backup ASE servers by backup ASE servers message tag
		/// </summary>
		public const string DeleteBackupAseServersByBackupAseServersTag = "DeleteBackupASEServersByBackupASEServers";
		
		/// <summary>
		/// Update backup ASE servers message tag
		/// </summary>
		public const string UpdateBackupAseServersTag = "UpdateBackupASEServers";
		
		/// <summary>
		/// Get backup ASE servers message tag
		/// </summary>
		public const string GetBackupAseServersTag = "GetBackupASEServers";
		
		/// <summary>
		/// Add MS servers to ASE server message tag
		/// </summary>
		public const string AddMsServersToAseServerTag = "AddMSServersToASEServer";
		
		/// <summary>
		/// Remove MS servers from ASE servers message tag
		/// </summary>
		public const string RemoveMsServersFromAseServersTag = "RemoveMSServersFromASEServers";
		
		/// <summary>
		/// Remove ASE servers MS servers by ASE servers message tag
		/// </summary>
		public const string RemoveAseMsServersByAseServersTag = "RemoveMSServersFromASEServersByASEServers";
		
		/// <summary>
		/// Remove ASE servers MS servers by MS servers message tag
		/// </summary>
		public const string RemoveAseMsServersByMsServersTag = "RemoveMSServersFromASEServersByMSServer";
		
		/// <summary>
		/// Update ASE servers <-> MS servers indexes message tag
		/// </summary>
		public const string UpdateAseMsServersIndexesTag = "UpdateASEServersMSServersIndexes";
		
		/// <summary>
		/// Add templates to ASE server message tag
		/// </summary>
		public const string AddTemplatesToAseServerTag = "AddTemplatesToASEServer";
		
		/// <summary>
		/// Remove templates from ASE servers message tag
		/// </summary>
		public const string RemoveTemplatesFromAseServersTag = "RemoveTemplatesFromASEServers";
		
		/// <summary>
		/// Remove ASE servers templates by ASE servers message tag
		/// </summary>
		public const string RemoveAseServersTemplatesByAseServersTag = "RemoveTemplatesFromASEServersByASEServers";
		
		/// <summary>
		/// Remove ASE servers templates by templates message tag
		/// </summary>
		public const string RemoveAseServersTemplatesByTemplatesTag = "RemoveTemplatesFromASEServersByMSServers";
		#endregion

		#region create / analyse create ase server message
		/// <summary>
		/// Create create ASE server message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="aseServer">ASE server</param>
		/// <returns>Message</returns>
		public static Message CreateCreateAseServerMessage(string serverId, string messageId, AseServer aseServer)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, CreateAseServerTag);
			XmlDocument document = rootElement.OwnerDocument;

			XmlElement element = aseServer.SerializeObject(document);
			// When SerializeObject returns null, the message holds only the root element, and the
			// reader turns that into an empty list.
			if (element != null)
			{
				rootElement.AppendChild(element);
			}

			// InnerXml of the owning document holds the whole message, including the root built by
			// CreateMessageElement, not only the children appended here.
			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create create ASE server answer message
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateCreateAseServerAnswer(string serverId, string messageId)
		{
			// A create answer carries nothing beyond the standard answer built from serverId and
			// messageId.
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get create ASE server data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="aseServers">Created ASE servers</param>
		public static void GetCreateAseServersData(XmlElement element, out List<AseServer> aseServers)
		{
			// Every child element is handed to AseServer.DeSerializeObject and null results are
			// dropped. The reader accepts any number of servers, although
			// CreateCreateAseServerMessage writes at most one.
			aseServers = (from child in element.Cast<XmlElement>() select AseServer.DeSerializeObject(child) into aseServer where aseServer != null select aseServer).ToList();
		}
		#endregion

		#region create / analyse delete ase servers message
		/// <summary>
		/// Create delete ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="idList">List of ASE server ids</param>
		/// <returns>Message</returns>
		public static Message CreateDeleteAseServersMessage(string serverId, string messageId, IList<int> idList)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, DeleteAseServersTag);
			XmlDocument document = rootElement.OwnerDocument;

			// A null or empty list gives a root with no Id elements, and GetDeleteAseServersData
			// then returns an empty list, not null.
			if ((idList != null) && (idList.Count > 0))
			{
				foreach (int id in idList)
				{
					XmlElement childElement = document.CreateElement("Id");
					childElement.InnerText = id.ToString();

					rootElement.AppendChild(childElement);
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create delete ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateDeleteAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get delete ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="idList">List of ASE server ids to delete</param>
		public static void GetDeleteAseServersData(XmlElement element, out IList<int> idList)
		{
			// The out list is always a new list, empty when the root has no Id children.
			idList = new List<int>();
			// foreach casts each child node to XmlElement. A text, comment or whitespace node
			// directly under the root therefore throws InvalidCastException.
			foreach (XmlElement child in element)
			{
				if (child.Name == "Id")
				{
					int id;
					// A failed TryParse sets id to 0, and 0 is still added, so non-numeric text
					// becomes id 0 instead of being skipped.
					int.TryParse(child.InnerText, out id);
					idList.Add(id);
				}
			}
		}
		#endregion

		#region create / analyse update ase servers message
		/// <summary>
		/// Create update ASE server message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="aseServer">ASE server</param>
		/// <returns>Message</returns>
		public static Message CreateUpdateAseServerMessage(string serverId, string messageId, AseServer aseServer)
		{
			// The single server is wrapped in a list so that it uses the same UpdateASEServers
			// layout as the multi-server call and is read by GetUpdateAseServersData.
			return CreateUpdateAseServersMessage(serverId, messageId, new List<AseServer> { aseServer });
		}

		/// <summary>
		/// Create update ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="aseServers">ASE servers</param>
		/// <returns>Message</returns>
		public static Message CreateUpdateAseServersMessage(string serverId, string messageId, IList<AseServer> aseServers)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, UpdateAseServersTag);
			XmlDocument document = rootElement.OwnerDocument;

			// Null or empty input yields a root with no server elements. The reader then returns
			// an empty list.
			if ((aseServers != null) && (aseServers.Count > 0))
			{
				foreach (AseServer aseServer in aseServers)
				{
					XmlElement childElement = aseServer.SerializeObject(document);
					if (childElement != null)
					{
						rootElement.AppendChild(childElement);
					}
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create update ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateUpdateAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get update ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="aseServers">ASE servers to update</param>
		public static void GetUpdateAseServersData(XmlElement element, out List<AseServer> aseServers)
		{
			// Children that DeSerializeObject turns into null are dropped, so the result may be
			// shorter than the number of child elements.
			aseServers = (from child in element.Cast<XmlElement>() select AseServer.DeSerializeObject(child) into aseServer where aseServer != null select aseServer).ToList();
		}
		#endregion

		#region create / analyse get ase servers message
		/// <summary>
		/// Create get ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="idList">List of ASE server ids</param>
		/// <returns>Message</returns>
		public static Message CreateGetAseServersMessage(string serverId, string messageId, IList<int> idList)
		{
			// Each id becomes one Id element. For example, [3, 7] gives <Id>3</Id><Id>7</Id>,
			// which GetGetAseServersData reads back with the same tag.
			return CreateMessage(serverId, messageId, GetAseServersTag, "Id", idList);
		}

		/// <summary>
		/// Create get ASE servers answer message
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="aseServers">List of ASE servers, may be empty or null</param>
		/// <returns>Answer message</returns>
		public static Message CreateGetAseServersAnswer(string serverId, string messageId, List<AseServer> aseServers)
		{
			// The answer is built under the same tag as the request and carries an Ok result
			// followed by the servers.
			return CreateGetAseServersAnswer(serverId, messageId, GetAseServersTag, aseServers);
		}

		/// <summary>
		/// Get get ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="idList">Ids of ASE servers to get</param>
		public static void GetGetAseServersData(XmlElement element, out IList<int> idList)
		{
			GetData(element, "Id", out idList);
		}
		#endregion

		#region create  / analyse get ase servers by name message
		/// <summary>
		/// Create get ASE servers by name message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameList">List of ASE server names</param>
		/// <returns>Message</returns>
		public static Message CreateGetAseServersByNameMessage(string serverId, string messageId, IList<string> serverNameList)
		{
			// Resolves to the ICollection<string> overload, so the names are written as given, one
			// ServerName element each.
			return CreateMessage(serverId, messageId, GetAseServersByNameTag, "ServerName", serverNameList);
		}

		/// <summary>
		/// Create get ASE servers by name answer message
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="aseServers">List of ASE servers, may be empty or null</param>
		/// <returns>Answer message</returns>
		public static Message CreateGetAseServersByNameAnswer(string serverId, string messageId, List<AseServer> aseServers)
		{
			return CreateGetAseServersAnswer(serverId, messageId, GetAseServersByNameTag, aseServers);
		}

		/// <summary>
		/// Get get ASE servers by name data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameList">List of server names for which to get ASE servers</param>
		public static void GetGetAseServersByNameData(XmlElement element, out IList<string> serverNameList)
		{
			serverNameList = new List<string>();
			// Names are taken verbatim from InnerText, so an empty ServerName element adds an
			// empty string. Children with other names are skipped.
			foreach (XmlElement child in element.Cast<XmlElement>().Where(child => child.Name == "ServerName"))
			{
				serverNameList.Add(child.InnerText);
			}
		}
		#endregion

		#region create / analyse get available ase servers message
		/// <summary>
		/// Create get available ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameIdList">List of MS server name ids</param>
		/// <returns>Message</returns>
		public static Message CreateGetAvailableAseServersMessage(string serverId, string messageId, IList<int> serverNameIdList)
		{
			// The tag is ServerNameId, the same tag GetGetAvailableAseServersData reads.
			return CreateMessage(serverId, messageId, GetAvailableAseServersTag, "ServerNameId", serverNameIdList);
		}

		/// <summary>
		/// Create get available ASE servers answer message 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="aseServers">ASE servers</param>
		/// <returns>Answer message</returns>
		public static Message CreateGetAvailableAseServersAnswer(string serverId, string messageId, List<AseServer> aseServers)
		{
			return CreateGetAseServersAnswer(serverId, messageId, GetAvailableAseServersTag, aseServers);
		}

		/// <summary>
		/// Get get available ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameIdList">List of MS server name ids for which to get available ASE servers</param>
		public static void GetGetAvailableAseServersData(XmlElement element, out IList<int> serverNameIdList)
		{
			GetData(element, "ServerNameId", out serverNameIdList);
		}
		#endregion

		#region create / analyse ase server list changed message
		/// <summary>
		/// Create ASE server list changed message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="aseServerList">Changed ASE servers</param>
		/// <param name="type">List change type</param>
		/// <returns>Message</returns>
		public static Message CreateAseServerListChangedMessage(string serverId, string messageId, List<AseServer> aseServerList,
		                                                        ListChangedType type)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, AseServerListChangedTag);

			XmlDocument document = rootElement.OwnerDocument;
			XmlElement element = null;

			// Only these four ListChangedType values produce a child element. Any other value,
			// such as ItemMoved, leaves the root empty and the servers are not written.
			// GetAseServerListChangedData then reports Reset with an empty list.
			switch (type)
			{
				case ListChangedType.ItemAdded:
					element = document.CreateElement("Added");
					break;

				case ListChangedType.ItemChanged:
					element = document.CreateElement("Changed");
					break;

				case ListChangedType.ItemDeleted:
					element = document.CreateElement("Removed");
					break;

				case ListChangedType.Reset:
					element = document.CreateElement("Reset");
					break;
			}

			// The servers are nested inside the change-type element, not placed directly under the
			// root, because the reader looks for them one level down.
			if (element != null)
			{
				rootElement.AppendChild(element);
				if (aseServerList != null)
				{
					foreach (AseServer aseServer in aseServerList)
					{
						// Null entries in the list are skipped rather than serialized.
						if (aseServer != null)
						{
							XmlElement childElement = aseServer.SerializeObject(document);
							if (childElement != null)
							{
								element.AppendChild(childElement);
							}
						}
					}
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create ASE server list changed message answer
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateAseServerListChangedAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get ASE server list changed data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="aseServers">Changed ASE servers</param>
		/// <param name="type">List change type</param>
		public static void GetAseServerListChangedData(XmlElement element, out List<AseServer> aseServers,
		                                               out ListChangedType type)
		{
			aseServers = new List<AseServer>();
			// Reset is returned when the root has no recognised child, including an empty root.
			type = ListChangedType.Reset;
			foreach (XmlElement child in element)
			{
				// Servers are collected from every child, including a child with an unknown name,
				// so servers under different change elements end up in one list.
				aseServers.AddRange(from grandchild in child.Cast<XmlElement>() select AseServer.DeSerializeObject(grandchild) into aseServer where aseServer != null select aseServer);

				// When several change elements are present, the last recognised one decides the
				// type.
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
					// An unknown child name is only logged. Its servers have already been added
					// above and the type stays as it was.
					Logger.LogInformation("Unknown list changed type encountered: " + child.Name, "AseServerMessageLibrary", "GetAseServerListChangedData");
				}
			}
		}
		#endregion

		#region create / analyse create backup ase server message
		/// <summary>
		/// Create create backup ASE server message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameId">Server name id for which to add backup name id</param>
		/// <param name="backupServerNameId">Backup server name id to add </param>
		/// <returns>Message</returns>
		public static Message CreateCreateBackupAseServerMessage(string serverId, string messageId, int serverNameId, int backupServerNameId)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, CreateBackupAseServerTag);
			XmlDocument document = rootElement.OwnerDocument;

			// Both ids are always written, even when they are -1, so a message from this method
			// always holds both elements.
			XmlElement element = document.CreateElement("ServerNameId");
			element.InnerText = serverNameId.ToString();
			rootElement.AppendChild(element);

			element = document.CreateElement("BackupServerNameId");
			element.InnerText = backupServerNameId.ToString();
			rootElement.AppendChild(element);

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create create backup ASE server answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateCreateBackupAseServerAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get create backup ASE server data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameId">Server name id for which to add backup name id</param>
		/// <param name="backupServerNameId">Backup server name id to add</param>
		public static void GetCreateBackupAseServerData(XmlElement element, out int serverNameId, out int backupServerNameId)
		{
			serverNameId = -1;
			backupServerNameId = -1;
			foreach (XmlElement child in element)
			{
				switch (child.Name)
				{
					case "ServerNameId":
						// int.Parse throws FormatException or OverflowException on bad text,
						// unlike the TryParse used by the other readers. A missing element leaves
						// the value at -1.
						serverNameId = int.Parse(child.InnerText);
						break;
					case "BackupServerNameId":
						backupServerNameId = int.Parse(child.InnerText);
						break;
				}
			}
		}
		#endregion

		#region create / analyse create backup ase servers message
		/// <summary>
		/// Create create backup ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="backupAseServers">Backup ASE servers to add</param>
		/// <returns>Message</returns>
		public static Message CreateCreateBackupAseServersMessage(string serverId, string messageId, IList<BackupAseServer> backupAseServers)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, CreateBackupAseServersTag);
			XmlDocument document = rootElement.OwnerDocument;

			// A null or empty list gives a root with no backup server elements, and the reader
			// returns an empty list.
			if ((backupAseServers != null) && (backupAseServers.Count > 0))
			{
				foreach (BackupAseServer backupAseServer in backupAseServers)
				{
					XmlElement element = backupAseServer.SerializeObject(document);
					if (element != null)
					{
						rootElement.AppendChild(element);
					}
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create create backup ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateCreateBackupAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get create backup ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="backupAseServers">Backup ASE servers to add</param>
		public static void GetCreateBackupAseServersData(XmlElement element, out IList<BackupAseServer> backupAseServers)
		{
			// Null results from BackupAseServer.DeSerializeObject are dropped. A non-element child
			// throws InvalidCastException in Cast<XmlElement>.
			backupAseServers =
				(from child in element.Cast<XmlElement>() select BackupAseServer.DeSerializeObject(child) into server where server != null select server).ToList();
		}
		#endregion

		#region create / analyse delete backup ase servers message
		/// <summary>
		/// Create delete backup ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="backupAseServers">Backup ASE servers to remove</param>
		/// <returns>Message</returns>
		public static Message CreateDeleteBackupAseServersMessage(string serverId, string messageId, IList<BackupAseServer> backupAseServers)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, DeleteBackupAseServersTag);
			XmlDocument document = rootElement.OwnerDocument;

			if ((backupAseServers != null) && (backupAseServers.Count > 0))
			{
				foreach (BackupAseServer backupAseServer in backupAseServers)
				{
					XmlElement element = backupAseServer.SerializeObject(document);
					if (element != null)
					{
						rootElement.AppendChild(element);
					}
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create delete backup ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateDeleteBackupAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get delete backup ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="backupAseServers">Backup ASE servers to remove</param>
		public static void GetDeleteBackupAseServersData(XmlElement element, out IList<BackupAseServer> backupAseServers)
		{
			backupAseServers =
				(from child in element.Cast<XmlElement>() select BackupAseServer.DeSerializeObject(child) into server where server != null select server).ToList();
		}
		#endregion

		#region create / analyse delete backup ase servers by ase servers message
		/// <summary>
		/// Create delete backup ASE servers by ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameIdList">Server name ids</param>
		/// <returns>Message</returns>
		public static Message CreateDeleteBackupAseServersByAseServersMessage(string serverId, string messageId, IList<int> serverNameIdList)
		{
			// Uses ServerNameId, the tag read by GetDeleteBackupAseServersByAseServersData.
			return CreateMessage(serverId, messageId, DeleteBackupAseServersByAseServersTag, "ServerNameId", serverNameIdList);
		}

		/// <summary>
		/// Create delete backup ASE servers by ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateDeleteBackupAseServersByAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get delete backup ASE servers by ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameIdList">List of server name ids</param>
		public static void GetDeleteBackupAseServersByAseServersData(XmlElement element, out IList<int> serverNameIdList)
		{
			GetData(element, "ServerNameId", out serverNameIdList);
		}
		#endregion

		#region create / analyse delete backup ase servers by backup ase servers message
		/// <summary>
		/// Create delete backup ASE servers by backup ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="backupServerNameIdList">List of backup server name ids</param>
		/// <returns>Message</returns>
		public static Message CreateDeleteBackupAseServersByBackupAseServersMessage(string serverId, string messageId, IList<int> backupServerNameIdList)
		{
			// Uses BackupServerNameId, the tag read by
			// GetDeleteBackupAseServersByBackupAseServersData, while the other backup deletion
			// uses ServerNameId.
			return CreateMessage(serverId, messageId, DeleteBackupAseServersByBackupAseServersTag, "BackupServerNameId", backupServerNameIdList);
		}

		/// <summary>
		/// Create delete backup ASE servers by backup ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateDeleteBackupAseServersByBackupAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get delete backup ASE servers by backup ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="backupServerNameIdList">List of backup server name ids</param>
		public static void GetDeleteBackupAseServersByBackupAseServersData(XmlElement element, out IList<int> backupServerNameIdList)
		{
			GetData(element, "BackupServerNameId", out backupServerNameIdList);
		}
		#endregion

		#region create / analyse update backup ase servers message
		/// <summary>
		/// Create update backup ASE server message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="backupAseServers">Backup ASE servers to update</param>
		/// <returns>Message</returns>
		public static Message CreateUpdateBackupAseServersMessage(string serverId, string messageId, IList<BackupAseServer> backupAseServers)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, UpdateBackupAseServersTag);
			XmlDocument document = rootElement.OwnerDocument;

			if ((backupAseServers != null) && (backupAseServers.Count > 0))
			{
				foreach (BackupAseServer backupAseServer in backupAseServers)
				{
					XmlElement element = backupAseServer.SerializeObject(document);
					if (element != null)
					{
						rootElement.AppendChild(element);
					}
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create update backup ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateUpdateBackupAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get update backup ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="backupAseServers">Backup ASE servers to update</param>
		public static void GetUpdateBackupAseServersData(XmlElement element, out IList<BackupAseServer> backupAseServers)
		{
			backupAseServers =
				(from child in element.Cast<XmlElement>() select BackupAseServer.DeSerializeObject(child) into server where server != null select server).ToList();
		}
		#endregion

		#region create / analyse get backup ase servers message
		/// <summary>
		/// Create get backup ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameIdList">Server name ids for which to get backup ASE servers</param>
		/// <returns>Message</returns>
		public static Message CreateGetBackupAseServersMessage(string serverId, string messageId, IList<int> serverNameIdList)
		{
			return CreateMessage(serverId, messageId, GetBackupAseServersTag, "ServerNameId", serverNameIdList);
		}

		/// <summary>
		/// Create get backup ASE servers answer message
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="backupAseServers">List of backup ASE servers</param>
		/// <returns>Answer message</returns>
		public static Message CreateGetBackupAseServersAnswer(string serverId, string messageId, IList<BackupAseServer> backupAseServers)
		{
			// Don't use the CreateGetAseServersAnswer directly, it is BackupAseServers
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, GetBackupAseServersTag);
			XmlDocument document = rootElement.OwnerDocument;

			// The Ok result is added to the root before the server elements, the same order the
			// private CreateGetAseServersAnswer uses for AseServer lists.
			StandardAnswerMessage.AddErrorInfo(rootElement, AnswerResult.Ok, null);

			if ((backupAseServers != null) && (backupAseServers.Count > 0))
			{
				foreach (BackupAseServer backupAseServer in backupAseServers)
				{
					// Null entries in the list are skipped rather than serialized.
					if (backupAseServer != null)
					{
						XmlElement element = backupAseServer.SerializeObject(document);
						if (element != null)
						{
							rootElement.AppendChild(element);
						}
					}
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Get get backup ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameIdList">Backup servers for which to get backup ASE servers</param>
		public static void GetGetBackupAseServersData(XmlElement element, out IList<int> serverNameIdList)
		{
			GetData(element, "ServerNameId", out serverNameIdList);
		}
		#endregion
		#region create / analyse add ms servers to ase server message

		/// <summary>
		/// Create add MS servers to ASE server message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameId">ASE server name id</param>
		/// <param name="msServerIndexList">List of MS server ids to add with respective indexes</param>
		/// <returns>Message</returns>
		public static Message CreateAddMsServersToAseServerMessage(string serverId, string messageId, int serverNameId, IDictionary<int, int> msServerIndexList)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, AddMsServersToAseServerTag);
			XmlDocument document = rootElement.OwnerDocument;

			// ServerNameId is written only together with a non-empty dictionary. A null or empty
			// dictionary therefore produces a bare root, and the reader then returns serverNameId
			// -1 and an empty dictionary.
			if ((msServerIndexList != null) && (msServerIndexList.Count > 0))
			{
				XmlElement element = document.CreateElement("ServerNameId");
				element.InnerText = serverNameId.ToString();
				rootElement.AppendChild(element);

				XmlElement listElement = document.CreateElement("KeyValuePairList");
				rootElement.AppendChild(listElement);
				foreach (KeyValuePair<int, int> pair in msServerIndexList)
				{
					element = document.CreateElement("KeyValuePair");
					listElement.AppendChild(element);

					XmlElement childElement = document.CreateElement("MSServerId");
					// The dictionary key is the MS server id and the value is its index.
					// GetAddMsServersToAseServerData reads them in the same roles.
					childElement.InnerText = pair.Key.ToString();
					element.AppendChild(childElement);

					childElement = document.CreateElement("Index");
					childElement.InnerText = pair.Value.ToString();
					element.AppendChild(childElement);
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create add MS servers to ASE server answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateAddMsServersToAseServerAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get add MS servers to ASE server data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameId">Server name id to which to add MS servers</param>
		/// <param name="msServerIndexList">List of MS server ids to add with respective indexes</param>
		public static void GetAddMsServersToAseServerData(XmlElement element, out int serverNameId, out IDictionary<int, int> msServerIndexList)
		{
			serverNameId = -1;
			msServerIndexList = new Dictionary<int, int>();
			foreach (XmlElement child in element)
			{
				switch (child.Name)
				{
					case "ServerNameId":
						int serverId;
						if (!int.TryParse(child.InnerText, out serverId))
						{
							// Inside a switch, continue moves on to the next child of the root. An
							// unparsable ServerNameId therefore leaves serverNameId at -1, or at
							// the value of an earlier ServerNameId element.
							continue;
						}

						serverNameId = serverId;
						break;

					case "KeyValuePairList":
						foreach (XmlElement pairElement in child.Cast<XmlElement>().Where(e => e.Name == "KeyValuePair"))
						{
							int id = -1;
							int index = -1;

							foreach (XmlElement grandchild in pairElement)
							{
								switch (grandchild.Name)
								{
									case "MSServerId":
										int parsedId;
										if (!int.TryParse(grandchild.InnerText, out parsedId))
										{
											continue;
										}
										id = parsedId;
										break;

									case "Index":
										int idx;
										if (int.TryParse(grandchild.InnerText, out idx))
										{
											index = idx;
										}
										break;
								}
							}

							// -1 serves as "not found", so a pair is dropped without notice when
							// its MSServerId or Index is missing, unparsable or literally -1. For
							// example, MSServerId 5 with Index "x" adds nothing.
							if ((id != -1) && (index != -1))
							{
								// Dictionary.Add throws ArgumentException when two KeyValuePair
								// elements carry the same MSServerId. The writer never repeats a
								// key because it enumerates a dictionary.
								msServerIndexList.Add(id, index);
							}
						}
						break;
				}
			}
		}
		#endregion

		#region create / analyse remove ms servers from ase servers message
		/// <summary>
		/// Create remove MS servers from ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverIdList">List of ASE server and MS server ids dictionary</param>
		/// <returns>Message</returns>
		public static Message CreateRemoveMsServersFromAseServersMessage(string serverId, string messageId, IList<KeyValuePair<int, int>> serverIdList)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, RemoveMsServersFromAseServersTag);
			XmlDocument document = rootElement.OwnerDocument;

			if ((serverIdList != null) && (serverIdList.Count > 0))
			{
				foreach (KeyValuePair<int, int> pair in serverIdList)
				{
					XmlElement element = document.CreateElement("KeyValuePair");
					rootElement.AppendChild(element);

					XmlElement childElement = document.CreateElement("ServerNameId");
					// Key is the ServerNameId and Value the MSServerId, the order
					// GetRemoveMsServersFromAseServersData expects.
					childElement.InnerText = pair.Key.ToString();
					element.AppendChild(childElement);

					childElement = document.CreateElement("MSServerId");
					childElement.InnerText = pair.Value.ToString();
					element.AppendChild(childElement);
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create remove MS servers from ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateRemoveMsServersFromAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get remove MS servers from ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverIdList">List of ASE server and MS server ids dictionary</param>
		public static void GetRemoveMsServersFromAseServersData(XmlElement element, out IList<KeyValuePair<int, int>> serverIdList)
		{
			serverIdList = new List<KeyValuePair<int, int>>();
			// Only KeyValuePair children count, and anything else under the root is ignored.
			// Unlike the dictionary readers, this list keeps duplicate pairs and their order.
			foreach (XmlElement pairElement in element.Cast<XmlElement>().Where(e => e.Name == "KeyValuePair"))
			{
				int id = -1;
				int index = -1;

				foreach (XmlElement grandchild in pairElement)
				{
					switch (grandchild.Name)
					{
						case "ServerNameId":
							int parsedId;
							if (!int.TryParse(grandchild.InnerText, out parsedId))
							{
								// Here continue moves on to the next grandchild, leaving id at -1
								// when the text does not parse.
								continue;
							}
							id = parsedId;
							break;

						case "MSServerId":
							int idx;
							if (int.TryParse(grandchild.InnerText, out idx))
							{
								index = idx;
							}
							break;
					}
				}

				// id holds the ServerNameId and index the MSServerId. A pair that lacks either
				// value or holds -1 is dropped.
				if ((id != -1) && (index != -1))
				{
					serverIdList.Add(new KeyValuePair<int, int>(id, index));
				}
			}
		}
		#endregion

		#region create / analyse remove ase ms servers by ase servers message
		/// <summary>
		/// Create remove ASE MS servers by ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameIdList">Server name ids</param>
		/// <returns>Message</returns>
		public static Message CreateRemoveAseMsServersByAseServersMessage(string serverId, string messageId, IList<int> serverNameIdList)
		{
			return CreateMessage(serverId, messageId, RemoveAseMsServersByAseServersTag, "ServerNameId", serverNameIdList);
		}

		/// <summary>
		/// Create remove ASE MS servers by ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateRemoveAseMsServersByAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get remove ASE MS servers by ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameIdList">List of server name ids</param>
		public static void GetRemoveAseMsServersByAseServersData(XmlElement element, out IList<int> serverNameIdList)
		{
			GetData(element, "ServerNameId", out serverNameIdList);
		}
		#endregion

		#region create / analyse remove ase ms servers by ms servers message
		/// <summary>
		/// Create remove ASE MS servers by MS servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="msServerIdList">MS Server ids</param>
		/// <returns>Message</returns>
		public static Message CreateRemoveAseMsServersByMsServersMessage(string serverId, string messageId, IList<int> msServerIdList)
		{
			// Uses MSServerId, the tag read by GetRemoveAseMsServersByMsServersData.
			return CreateMessage(serverId, messageId, RemoveAseMsServersByMsServersTag, "MSServerId", msServerIdList);
		}

		/// <summary>
		/// Create remove ASE MS servers by MS servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateRemoveAseMsServersByMsServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get remove ASE MS servers by MS servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="msServerIdList">List of MS server ids</param>
		public static void GetRemoveAseMsServersByMsServersData(XmlElement element, out IList<int> msServerIdList)
		{
			GetData(element, "MSServerId", out msServerIdList);
		}
		#endregion

		#region create / analyse update ase ms servers indexes message
		/// <summary>
		/// Create update ASE MS servers indexes message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameId">ASE Server id of servers for which to update indexes</param>
		/// <param name="msServerIndexList">List of MS Server ids with respective indexes</param>
		/// <returns>Message</returns>
		public static Message CreateUpdateAseMsServersIndexesMessage(string serverId, string messageId, int serverNameId, IDictionary<int, int> msServerIndexList)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, UpdateAseMsServersIndexesTag);
			XmlDocument document = rootElement.OwnerDocument;

			// Same layout as CreateAddMsServersToAseServerMessage: ServerNameId and
			// KeyValuePairList are written only for a non-empty dictionary. For example,
			// serverNameId 2 with {10: 0, 11: 1} gives ServerNameId 2 and two KeyValuePair
			// entries, with MSServerId 10, Index 0 and MSServerId 11, Index 1.
			if ((msServerIndexList != null) && (msServerIndexList.Count > 0))
			{
				XmlElement element = document.CreateElement("ServerNameId");
				element.InnerText = serverNameId.ToString();
				rootElement.AppendChild(element);

				XmlElement listElement = document.CreateElement("KeyValuePairList");
				rootElement.AppendChild(listElement);
				foreach (KeyValuePair<int, int> pair in msServerIndexList)
				{
					element = document.CreateElement("KeyValuePair");
					listElement.AppendChild(element);

					XmlElement childElement = document.CreateElement("MSServerId");
					childElement.InnerText = pair.Key.ToString();
					element.AppendChild(childElement);

					childElement = document.CreateElement("Index");
					childElement.InnerText = pair.Value.ToString();
					element.AppendChild(childElement);
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create update ASE MS servers indexes answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateUpdateAseMsServersIndexesAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get update ASE MS servers indexes data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameId">ASE Server id of servers for which to update indexes</param>
		/// <param name="msServerIndexList">List of MS Server ids with respective indexes</param>
		public static void GetUpdateAseMsServersIndexesData(XmlElement element, out int serverNameId, out IDictionary<int, int> msServerIndexList)
		{
			serverNameId = -1;
			msServerIndexList = new Dictionary<int, int>();
			foreach (XmlElement child in element)
			{
				switch (child.Name)
				{
					case "ServerNameId":
						int serverId;
						if (!int.TryParse(child.InnerText, out serverId))
						{
							// continue moves on to the next child, so an unparsable ServerNameId
							// keeps -1 or the earlier value.
							continue;
						}

						serverNameId = serverId;
						break;

					case "KeyValuePairList":
						foreach (XmlElement pairElement in child.Cast<XmlElement>().Where(e => e.Name == "KeyValuePair"))
						{
							int id = -1;
							int index = -1;

							foreach (XmlElement grandchild in pairElement)
							{
								switch (grandchild.Name)
								{
									case "MSServerId":
										int parsedId;
										if (!int.TryParse(grandchild.InnerText, out parsedId))
										{
											continue;
										}
										id = parsedId;
										break;

									case "Index":
										int idx;
										if (int.TryParse(grandchild.InnerText, out idx))
										{
											index = idx;
										}
										break;
								}
							}

							// Same rules as GetAddMsServersToAseServerData: -1 or unparsable
							// values drop the pair, and a repeated MSServerId makes Add throw
							// ArgumentException.
							if ((id != -1) && (index != -1))
							{
								msServerIndexList.Add(id, index);
							}
						}
						break;
				}
			}
		}
		#endregion
		#region create / analyse add templates to ase server message
		/// <summary>
		/// Create add templates to ASE server message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameId">ASE Server id</param>
		/// <param name="templateIdList">List of template ids to add</param>
		/// <returns>Message</returns>
		public static Message CreateAddTemplatesToAseServerMessage(string serverId, string messageId, int serverNameId, IList<int> templateIdList)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, AddTemplatesToAseServerTag);
			XmlDocument document = rootElement.OwnerDocument;

			// ServerNameId and Templates are written only when there is at least one template id.
			// Otherwise the reader returns -1 and an empty list.
			if ((templateIdList != null) && (templateIdList.Count > 0))
			{
				XmlElement element = document.CreateElement("ServerNameId");
				element.InnerText = serverNameId.ToString();
				rootElement.AppendChild(element);

				element = document.CreateElement("Templates");
				rootElement.AppendChild(element);
				foreach (int id in templateIdList)
				{
					XmlElement childElement = document.CreateElement("TemplateId");
					childElement.InnerText = id.ToString();

					element.AppendChild(childElement);
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create add templates to ASE server answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateAddTemplatesToAseServerAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get add templates to ASE server data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameId">ASE Server id</param>
		/// <param name="templateIdList">List of template ids to add</param>
		public static void GetAddTemplatesToAseServerData(XmlElement element, out int serverNameId, out IList<int> templateIdList)
		{
			serverNameId = -1;
			templateIdList = new List<int>();
			foreach (XmlElement child in element)
			{
				if (child.Name == "ServerNameId")
				{
					int serverId;
					// An unparsable ServerNameId is ignored, which keeps -1 or the value of an
					// earlier ServerNameId element.
					if (int.TryParse(child.InnerText, out serverId))
					{
						serverNameId = serverId;
					}
				}
				else if (child.Name == "Templates")
				{
					// Only TemplateId children of the Templates element are read. TemplateId
					// elements placed directly under the root are ignored.
					foreach (XmlElement idElement in child.Cast<XmlElement>().Where(idElement => idElement.Name == "TemplateId"))
					{
						int id;
						// An unparsable TemplateId is added as 0, not skipped.
						int.TryParse(idElement.InnerText, out id);
						templateIdList.Add(id);
					}
				}
			}
		}
		#endregion

		#region create / analyse remove templates from ase servers message
		/// <summary>
		/// Create remove templates from ASE servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="idList">List of ASE Server/Template id pairs</param>
		/// <returns>Message</returns>
		public static Message CreateRemoveTemplatesFromAseServersMessage(string serverId, string messageId, IList<KeyValuePair<int, int>> idList)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, RemoveTemplatesFromAseServersTag);
			XmlDocument document = rootElement.OwnerDocument;

			if ((idList != null) && (idList.Count > 0))
			{
				foreach (KeyValuePair<int, int> pair in idList)
				{
					XmlElement element = document.CreateElement("KeyValuePair");
					rootElement.AppendChild(element);

					XmlElement childElement = document.CreateElement("ServerNameId");
					childElement.InnerText = pair.Key.ToString();
					element.AppendChild(childElement);

					// The template id is written under the MSServerId tag, and
					// GetRemoveTemplatesFromAseServersData reads it back from that same tag.
					// Renaming the tag on one side alone makes the reader drop every pair. For
					// example, the pair (4, 9) becomes a KeyValuePair with ServerNameId 4 and
					// MSServerId 9.
					childElement = document.CreateElement("MSServerId");
					childElement.InnerText = pair.Value.ToString();
					element.AppendChild(childElement);
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Create remove templates from ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateRemoveTemplatesFromAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get remove templates from ase servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="idList">List of ASE Server/template id pairs</param>
		public static void GetRemoveTemplatesFromAseServersData(XmlElement element, out IList<KeyValuePair<int, int>> idList)
		{
			idList = new List<KeyValuePair<int, int>>();
			foreach (XmlElement pairElement in element.Cast<XmlElement>().Where(e => e.Name == "KeyValuePair"))
			{
				int id = -1;
				int index = -1;

				foreach (XmlElement grandchild in pairElement)
				{
					switch (grandchild.Name)
					{
						case "ServerNameId":
							int parsedId;
							if (!int.TryParse(grandchild.InnerText, out parsedId))
							{
								continue;
							}
							id = parsedId;
							break;

						// This tag holds the template id of the pair, as written by
						// CreateRemoveTemplatesFromAseServersMessage.
						case "MSServerId":
							int idx;
							if (int.TryParse(grandchild.InnerText, out idx))
							{
								index = idx;
							}
							break;
					}
				}

				// id holds the ServerNameId and index holds the template id. A pair that is
				// missing either value, fails to parse, or holds -1 is dropped without notice.
				if ((id != -1) && (index != -1))
				{
					idList.Add(new KeyValuePair<int, int>(id, index));
				}
			}
		}
		#endregion

		#region create / analyse remove ase servers templates by ase servers message
		/// <summary>
		/// Create remove ASE servers templates by ase servers message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="serverNameIdList">Server name ids</param>
		/// <returns>Message</returns>
		public static Message CreateRemoveAseServersTemplatesByAseServersMessage(string serverId, string messageId, IList<int> serverNameIdList)
		{
			return CreateMessage(serverId, messageId, RemoveAseServersTemplatesByAseServersTag, "ServerNameId", serverNameIdList);
		}

		/// <summary>
		/// Create remove ASE servers templates by ASE servers answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateRemoveAseServersTemplatesByAseServersAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get remove ASE servers templates by ASE servers data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="serverNameIdList">List of server name ids</param>
		public static void GetRemoveAseServersTemplatesByAseServersData(XmlElement element, out IList<int> serverNameIdList)
		{
			GetData(element, "ServerNameId", out serverNameIdList);
		}
		#endregion

		#region create / analyse remove ase servers templates by templates message
		/// <summary>
		/// Create remove ASE servers template by templates message
		/// </summary>
		/// <param name="serverId">Initiating server id</param>
		/// <param name="messageId">Message id</param>
		/// <param name="templateIdList">List of template ids</param>
		/// <returns>Message</returns>
		public static Message CreateRemoveAseServersTemplatesByTemplatesMessage(string serverId, string messageId, IList<int> templateIdList)
		{
			// Uses TemplateId, the tag read by GetRemoveAseServersTemplatesByTemplatesData.
			return CreateMessage(serverId, messageId, RemoveAseServersTemplatesByTemplatesTag, "TemplateId", templateIdList);
		}

		/// <summary>
		/// Create remove ASE servers templates by templates answer message
		/// Wraps a call to the StandardAnswer 
		/// </summary>
		/// <param name="serverId">Server id</param>
		/// <param name="messageId">Message id</param>
		/// <returns>Answer message</returns>
		public static Message CreateRemoveAseServersTemplatesByTemplatesAnswer(string serverId, string messageId)
		{
			return Message.CreateStandardAnswer(serverId, messageId);
		}

		/// <summary>
		/// Get remove ASE servers templates by templates data
		/// </summary>
		/// <param name="element">Message root element</param>
		/// <param name="templateIdList">List of template ids</param>
		public static void GetRemoveAseServersTemplatesByTemplatesData(XmlElement element, out IList<int> templateIdList)
		{
			GetData(element, "TemplateId", out templateIdList);
		}
		#endregion

		#region private helper methods
		private static Message CreateMessage(string serverId, string messageId, string messageName, string elementTag, IEnumerable<int> list)
		{
			// The ints are converted to strings up front so that both overloads share one writer,
			// and ToList supplies the Count the writer checks. A null list is passed on as null
			// and yields a root with no children.
			return CreateMessage(serverId, messageId, messageName, elementTag, list != null ? list.Select(i => i.ToString()).ToList() : null);
		}

		/// <summary>
		/// Each string becomes the InnerText of one elementTag element directly under the root, in
		/// list order. Setting InnerText escapes XML special characters.
		/// </summary>
		private static Message CreateMessage(string serverId, string messageId, string messageName, string elementTag, ICollection<string> list)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, messageName);
			XmlDocument document = rootElement.OwnerDocument;

			// A null or empty collection leaves only the root, which GetData reads as an empty
			// list.
			if ((list != null) && (list.Count > 0))
			{
				foreach (string item in list)
				{
					XmlElement childElement = document.CreateElement(elementTag);
					childElement.InnerText = item;

					rootElement.AppendChild(childElement);
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Shared by the three AseServer get answers. Each passes its own request tag as
		/// messageName, so the answer carries the tag of the request it answers.
		/// </summary>
		private static Message CreateGetAseServersAnswer(string serverId, string messageId, string messageName, ICollection<AseServer> aseServers)
		{
			XmlElement rootElement = Message.CreateMessageElement(serverId, messageId, messageName);
			XmlDocument document = rootElement.OwnerDocument;

			// The result is added to the root before any server element, so every answer built
			// here reports Ok.
			StandardAnswerMessage.AddErrorInfo(rootElement, AnswerResult.Ok, null);

			// A null or empty collection gives an answer that holds only the Ok result.
			if ((aseServers != null) && (aseServers.Count > 0))
			{
				foreach (AseServer aseServer in aseServers)
				{
					XmlElement childElement = aseServer.SerializeObject(document);
					if (childElement != null)
					{
						rootElement.AppendChild(childElement);
					}
				}
			}

			return new Message(serverId, messageId, document.InnerXml);
		}

		/// <summary>
		/// Shared reader for every message built by the IEnumerable&lt;int&gt; CreateMessage
		/// overload. elementTag must match the tag used on the writing side.
		/// </summary>
		private static void GetData(IEnumerable rootElement, string elementTag, out IList<int> list)
		{
			list = new List<int>();
			// XmlElement enumerates its child nodes. Cast<XmlElement> throws InvalidCastException
			// if any of them is not an element, so the root must hold element children only.
			// Children with a name other than elementTag are ignored.
			foreach (XmlElement child in rootElement.Cast<XmlElement>().Where(e => e.Name == elementTag))
			{
				int id;
				// Text that does not parse adds 0, as in GetDeleteAseServersData. Duplicates are
				// kept in document order.
				int.TryParse(child.InnerText, out id);
				list.Add(id);
			}
		}
		#endregion
	}
}
