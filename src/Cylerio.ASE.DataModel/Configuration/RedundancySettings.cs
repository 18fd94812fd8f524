/*
 * Holds the failover and monitoring settings: contact details, retry counts, check intervals in
 * milliseconds, an output queue size, and a set of backup servers walked by a rotating index.
 * Every numeric setter ignores a value equal to the current one and, when given anything below 1,
 * restores that field's initial default. SerializeObject writes the scalar settings as flat child
 * elements, and DeSerializeObject reads them back through the same setters, so out-of-range values
 * are corrected on load. GetCurrentActiveBackupServer and SetInactiveBackupServer share
 * _currentBackupServer under a lock on the backup dictionary, and together they step through the
 * servers in turn.
 */
namespace Cylerio.ASE.DataModel.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

	using Cylerio.CommonLibrary.Logging;

	/// <summary>
	/// Represents the Redundancy Settings
	/// </summary>
	[XmlType("RedundancySettingsBase")]
	[ComVisible(false)]
	public class RedundancySettings
	{
		#region fields
		/// <summary>
		/// Contact strings start empty rather than null, so SerializeObject writes empty elements
		/// for them on a fresh instance.
		/// </summary>
		private string _emailAddress = "";
		private string _phoneNumber = "";
		/// <summary>
		/// Null means no alias is set; SerializeObject then writes an empty element, which gives no
		/// text node on reading, so the value stays null after a round trip.
		/// </summary>
		private int? _smsAccountAlias;
		private int? _smtpServerAlias;

		/// <summary>
		/// Retry counts: each defaults to 3, and its setter falls back to 3 for any value below 1.
		/// </summary>
		private int _maxNumberOfTriesCheckResponse = 3;
		private int _maxNumberOfTriesCheckTaskStatus = 3;
		private int _maxNumberOfTriesCheckRows = 3;
		private int _maxNumberOfTriesBeforeTakeOver = 3;

		/// <summary>
		/// Intervals in milliseconds: each defaults to 1000, and its setter falls back to 1000 for
		/// any value below 1.
		/// </summary>
		private int _timeIntervalCheckResponse = 1000;
		private int _timeIntervalCheckTaskStatus = 1000;
		private int _timeIntervalCheckRows = 1000;
		private int _timeIntervalBeforeTakeOver = 1000;
		/// <summary>
		/// One minute (60 × 1000 ms); the matching setter restores 60000 for values below 1.
		/// </summary>
		private int _timeIntervalCheckBackupServers = 60*1000;
		private int _activeOutputQueueSize = 500;
    	/// <summary>
    	/// Also 60000 ms by default, with 60000 as the fallback for values below 1.
    	/// </summary>
    	private int _answerTimeOut = 60000;

    	/// <summary>
    	/// Keys are the backup servers; the int values are not read anywhere in this class.
    	/// Enumeration order of this dictionary decides which server an index points at.
    	/// </summary>
    	private Dictionary<AseServer, int> _aseBackupServers;
		/// <summary>
		/// Position into the enumeration of _aseBackupServers; starts at 0 and is read and changed
		/// only under the lock on that dictionary.
		/// </summary>
		private int _currentBackupServer;

		#endregion


		#region Properties
		/// <summary>
		/// Gets or sets the EmailAddress
		/// </summary>
		public string EmailAddress
		{
			get { return _emailAddress; }
			set { _emailAddress = value; }
		}

		/// <summary>
		/// Gets or sets the PhoneNumber
		/// </summary>
		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set { _phoneNumber = value; }
		}

		/// <summary>
		/// Gets or sets the SmsAccountAlias
		/// </summary>		
		public int? SmsAccountAlias
		{
			get { return _smsAccountAlias; }
			set { _smsAccountAlias = value; }
		}

		/// <summary>
		/// Gets or sets the SmtpServerAlias
		/// </summary>		
		public int? SmtpServerAlias
		{
			get { return _smtpServerAlias; }
			set { _smtpServerAlias = value; }
		}

		/// <summary>
		/// Gets or sets the MaxNumberOfTriesBeforeTakeOver
		/// </summary>	
		public int MaxNumberOfTriesCheckMainResponse
		{
			// This property and the other "Main"/"Backup" ones keep their values in differently
			// named fields: Main maps to the *BeforeTakeOver fields and Backup to the
			// *CheckResponse fields, which matters when editing Clone or the field defaults.
			get { return _maxNumberOfTriesBeforeTakeOver; }
			set
			{
				// The clamp runs only when the value changes; for example, with a current value of
				// 3, setting -5 stores -5 and then resets it to 3, while setting 3 does nothing.
				if (_maxNumberOfTriesBeforeTakeOver != value)
				{
					_maxNumberOfTriesBeforeTakeOver = value;

					if (_maxNumberOfTriesBeforeTakeOver < 1) _maxNumberOfTriesBeforeTakeOver = 3;
				}
			}
		}

		/// <summary>
		/// Gets or sets the MaxNumberOfTriesCheckResponse
		/// </summary>	
		public int MaxNumberOfTriesCheckBackupResponse
		{
			// Backed by _maxNumberOfTriesCheckResponse, not by a field with "Backup" in its name.
			get { return _maxNumberOfTriesCheckResponse; }
			set
			{
				if (_maxNumberOfTriesCheckResponse != value)
				{
					_maxNumberOfTriesCheckResponse = value;

					if (_maxNumberOfTriesCheckResponse < 1) _maxNumberOfTriesCheckResponse = 3;
				}
			}
		}

		/// <summary>
		/// Gets or sets the MaxNumberOfTriesCheckRows
		/// </summary>	
		public int MaxNumberOfTriesCheckRows
		{
			get { return _maxNumberOfTriesCheckRows; }
			set
			{
				if (_maxNumberOfTriesCheckRows != value)
				{
					_maxNumberOfTriesCheckRows = value;

					if (_maxNumberOfTriesCheckRows < 1) _maxNumberOfTriesCheckRows = 3;
				}
			}
		}

		/// <summary>
		/// Gets or sets the MaxNumberOfTriesCheckTaskStatus
		/// </summary>	
		public int MaxNumberOfTriesCheckTaskStatus
		{
			get { return _maxNumberOfTriesCheckTaskStatus; }
			set
			{
				if (_maxNumberOfTriesCheckTaskStatus != value)
				{
					_maxNumberOfTriesCheckTaskStatus = value;

					if (_maxNumberOfTriesCheckTaskStatus < 1) _maxNumberOfTriesCheckTaskStatus = 3;
				}
			}
		}

		/// <summary>
		/// Gets or sets the TimeIntervalBeforeTakeOver in ms
		/// </summary>	
		public int TimeIntervalCheckMainResponse
		{
			// Backed by _timeIntervalBeforeTakeOver; setting 0 here yields 1000.
			get { return _timeIntervalBeforeTakeOver; }
			set
			{
				if (_timeIntervalBeforeTakeOver != value)
				{
					_timeIntervalBeforeTakeOver = value;

					if (_timeIntervalBeforeTakeOver < 1) _timeIntervalBeforeTakeOver = 1000;
				}
			}
		}

		/// <summary>
		/// Gets or sets the TimeIntervalCheckResponse in ms
		/// </summary>	
		public int TimeIntervalCheckBackupResponse
		{
			// Backed by _timeIntervalCheckResponse; setting 0 here yields 1000.
			get { return _timeIntervalCheckResponse; }
			set
			{
				if (_timeIntervalCheckResponse != value)
				{
					_timeIntervalCheckResponse = value;

					if (_timeIntervalCheckResponse < 1) _timeIntervalCheckResponse = 1000;
				}
			}
		}

		/// <summary>
		/// Gets or sets the TimeIntervalCheckTaskStatus in ms
		/// </summary>	
		public int TimeIntervalCheckTaskStatus
		{
			get { return _timeIntervalCheckTaskStatus; }
			set
			{
				if (_timeIntervalCheckTaskStatus != value)
				{
					_timeIntervalCheckTaskStatus = value;

					if (_timeIntervalCheckTaskStatus < 1) _timeIntervalCheckTaskStatus = 1000;
				}
			}
		}

		/// <summary>
		/// Gets or sets the TimeIntervalCheckRows in ms
		/// </summary>	
		public int TimeIntervalCheckRows
		{
			get { return _timeIntervalCheckRows; }
			set
			{
				if (_timeIntervalCheckRows != value)
				{
					_timeIntervalCheckRows = value;

					if (_timeIntervalCheckRows < 1) _timeIntervalCheckRows = 1000;
				}
			}
		}

		/// <summary>
		/// Gets or sets the TimeIntervalCheckBackupServers in ms
		/// </summary>	
		public int TimeIntervalCheckBackupServers
		{
			get { return _timeIntervalCheckBackupServers; }
			set
			{
				if (_timeIntervalCheckBackupServers != value)
				{
					_timeIntervalCheckBackupServers = value;

					if (_timeIntervalCheckBackupServers < 1) _timeIntervalCheckBackupServers = 60000;
				}
			}
		}

		/// <summary>
		/// Gets or sets the TimeOut in ms
		/// </summary>	
		public int AnswerTimeOut
		{
			get { return _answerTimeOut; }
			set
			{
				if (_answerTimeOut != value)
				{
					_answerTimeOut = value;

					if (_answerTimeOut < 1) _answerTimeOut = 60000;
				}
			}
		}

		/// <summary>
		/// Same rule as the other numeric settings: values below 1 become 500.
		/// </summary>
		public int ActiveOutputQueueSize
		{
			get
			{
				return _activeOutputQueueSize;
			}
			set
			{
				if(_activeOutputQueueSize != value)
				{
					_activeOutputQueueSize = value;

					if (_activeOutputQueueSize < 1) _activeOutputQueueSize = 500;
				}
			}
		}

		/// <summary>
		/// Gets or sets the Backup servers
		/// </summary>	
		[XmlIgnore]
		public Dictionary<AseServer, int> AseBackupServers
		{
			get { return _aseBackupServers; }
			set
			{
				// The setter stores a copy, so later changes to the caller's dictionary do not
				// reach these settings; the Dictionary copy constructor throws
				// ArgumentNullException when given null. XmlIgnore keeps this out of XmlSerializer
				// output, and SerializeObject does not write it either.
				_aseBackupServers = new Dictionary<AseServer, int>(value);
			}
		}

		/// <summary>
		/// Determine whether to use multi ase or one ase
		/// </summary>
		public bool UseMultiAse { get; set; }

		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="RedundancySettings"/> class.
		/// </summary>
		public RedundancySettings()
		{
			UseMultiAse = false;
			_aseBackupServers = new Dictionary<AseServer, int>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// True only when at least one backup server is present; callers can use this before
		/// GetCurrentActiveBackupServer, which throws on an empty set.
		/// </summary>
		public bool HasBackupServers() 
		{
			lock (_aseBackupServers)
			{
				return (_aseBackupServers != null && _aseBackupServers.Count > 0);
			}
		}

		public AseServer GetCurrentActiveBackupServer()
		{
			lock(_aseBackupServers)
			{
				// The index can be out of range if the dictionary was replaced with a smaller one;
				// for example, index 2 with two servers falls through and restarts at the first
				// server.
				if(_currentBackupServer < _aseBackupServers.Count)
				{
					var server = _aseBackupServers.ElementAt(_currentBackupServer);
					return server.Key;   
				}

				// With no backup servers, ElementAt(0) throws ArgumentOutOfRangeException after
				// the index has been reset to 0.
				_currentBackupServer = 0;
				return _aseBackupServers.ElementAt(_currentBackupServer).Key;   
			}
		}

		public void SetInactiveBackupServer()
		{
			lock(_aseBackupServers)
			{
				// Advances round-robin: with three servers the index goes 0, 1, 2, then back to 0.
				_currentBackupServer++;

				// Also covers an empty set: 0 becomes 1, which is not below a count of 0, so the
				// index returns to 0.
				if(_currentBackupServer >= _aseBackupServers.Count)
				{
					_currentBackupServer = 0;
				}
			}
		}

        public void SerializeObject(System.Xml.XmlWriter xmlWriter)
        {
            try
            {
                // The element name written here is "RedundancySettings", which differs from the
                // XmlType name "RedundancySettingsBase" that applies only to XmlSerializer. The
                // backup servers and the current index are not written.
                xmlWriter.WriteStartElement("RedundancySettings");
                xmlWriter.WriteElementString("EmailAddress", EmailAddress);
                xmlWriter.WriteElementString("PhoneNumber", PhoneNumber);
                // Nullable ToString gives an empty string when no alias is set, so the element is
                // written empty instead of being left out.
                xmlWriter.WriteElementString("SmsAccountAlias", SmsAccountAlias.ToString());
                xmlWriter.WriteElementString("SmtpServerAlias", SmtpServerAlias.ToString());
                xmlWriter.WriteElementString("MaxNumberOfTriesCheckMainResponse", MaxNumberOfTriesCheckMainResponse.ToString());
                xmlWriter.WriteElementString("MaxNumberOfTriesCheckBackupResponse", MaxNumberOfTriesCheckBackupResponse.ToString());
                xmlWriter.WriteElementString("MaxNumberOfTriesCheckRows", MaxNumberOfTriesCheckRows.ToString());
                xmlWriter.WriteElementString("MaxNumberOfTriesCheckTaskStatus", MaxNumberOfTriesCheckTaskStatus.ToString());
                xmlWriter.WriteElementString("TimeIntervalCheckMainResponse", TimeIntervalCheckMainResponse.ToString());
                xmlWriter.WriteElementString("TimeIntervalCheckBackupResponse", TimeIntervalCheckBackupResponse.ToString());
                xmlWriter.WriteElementString("TimeIntervalCheckTaskStatus", TimeIntervalCheckTaskStatus.ToString());
                xmlWriter.WriteElementString("TimeIntervalCheckRows", TimeIntervalCheckRows.ToString());
                xmlWriter.WriteElementString("TimeIntervalCheckBackupServers", TimeIntervalCheckBackupServers.ToString());
                xmlWriter.WriteElementString("AnswerTimeOut", AnswerTimeOut.ToString());
                xmlWriter.WriteElementString("ActiveOutputQueueSize", ActiveOutputQueueSize.ToString());
                // bool.ToString writes "True" or "False"; bool.Parse accepts these back without
                // regard to case.
                xmlWriter.WriteElementString("UseMultiAse", UseMultiAse.ToString());
                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public static RedundancySettings DeSerializeObject(System.Xml.XmlReader xmlReader)
        {
            try
            {
                // A null reader skips the loop and the method returns null; any other reader
                // yields an instance even if none of its elements match.
                if (xmlReader != null)
                {
                    RedundancySettings redundancySettings = new RedundancySettings();

                    string elementName = string.Empty;
                    // Parse the file and display each of the nodes.
                    while (xmlReader.Read())
                    {
                        try
                        {
                            // Element nodes only remember their name; the following Text or CDATA
                            // node supplies the value, so each value is applied under the last
                            // element name seen. Names not listed below are ignored.
                            switch (xmlReader.NodeType)
                            {
                                case System.Xml.XmlNodeType.Element:
                                    // String Primitive
                                    elementName = xmlReader.Name;                                    
                                    break;

                                // CDATA is handled like plain text, so a value wrapped in CDATA
                                // sections loads the same way.
                                case System.Xml.XmlNodeType.Text:
                                case System.Xml.XmlNodeType.CDATA:
                                    switch (elementName)
                                    {
                                        case "EmailAddress":
                                            redundancySettings.EmailAddress = xmlReader.Value;
                                            break;

                                        case "PhoneNumber":
                                            redundancySettings.PhoneNumber = xmlReader.Value;
                                            break;

                                        case "SmsAccountAlias":
                                            // Values pass through the public setters; for example,
                                            // a stored MaxNumberOfTriesCheckRows of 0 loads as 3.
                                            redundancySettings.SmsAccountAlias = int.Parse(xmlReader.Value);
                                            break;

                                        case "SmtpServerAlias":
                                            redundancySettings.SmtpServerAlias = int.Parse(xmlReader.Value);
                                            break;

                                        case "MaxNumberOfTriesCheckMainResponse":
                                            // A value that int.Parse rejects throws into the
                                            // per-node catch below, so that one setting keeps its
                                            // default and reading continues.
                                            redundancySettings.MaxNumberOfTriesCheckMainResponse = int.Parse(xmlReader.Value);
                                            break;

                                        case "MaxNumberOfTriesCheckBackupResponse":
                                            redundancySettings.MaxNumberOfTriesCheckBackupResponse = int.Parse(xmlReader.Value);
                                            break;

                                        case "MaxNumberOfTriesCheckRows":
                                            redundancySettings.MaxNumberOfTriesCheckRows = int.Parse(xmlReader.Value);
                                            break;

                                        case "MaxNumberOfTriesCheckTaskStatus":
                                            redundancySettings.MaxNumberOfTriesCheckTaskStatus = int.Parse(xmlReader.Value);
                                            break;

                                        case "TimeIntervalCheckMainResponse":
                                            redundancySettings.TimeIntervalCheckMainResponse = int.Parse(xmlReader.Value);
                                            break;

                                        case "TimeIntervalCheckBackupResponse":
                                            redundancySettings.TimeIntervalCheckBackupResponse = int.Parse(xmlReader.Value);
                                            break;

                                        case "TimeIntervalCheckTaskStatus":
                                            redundancySettings.TimeIntervalCheckTaskStatus = int.Parse(xmlReader.Value);
                                            break;

                                        case "TimeIntervalCheckRows":
                                            redundancySettings.TimeIntervalCheckRows = int.Parse(xmlReader.Value);
                                            break;

                                        case "TimeIntervalCheckBackupServers":
                                            redundancySettings.TimeIntervalCheckBackupServers = int.Parse(xmlReader.Value);
                                            break;

                                        case "AnswerTimeOut":
                                            redundancySettings.AnswerTimeOut = int.Parse(xmlReader.Value);
                                            break;

                                        case "ActiveOutputQueueSize":
                                            redundancySettings.ActiveOutputQueueSize = int.Parse(xmlReader.Value);
                                            break;

                                        case "UseMultiAse":
                                            redundancySettings.UseMultiAse = bool.Parse(xmlReader.Value);
                                            break;
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged per node, so one bad value does not stop the
                            // remaining settings from loading.
                            Logger.LogException(ex);
                        }
                    }
                    // The loop runs until Read returns false, so it consumes the whole reader; a
                    // subtree reader keeps it to a single element.
                    return redundancySettings;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            // Reached only for a null reader or when an exception escapes outside the per-node
            // handler.
            return null;
        }

		public RedundancySettings Clone() 
		{
			// Copies go through the setters, but the source values are already 1 or more, so none
			// are reset. The clone starts with an empty backup dictionary and index 0, because
			// neither is copied.
			return new RedundancySettings() {
				EmailAddress = _emailAddress,
				PhoneNumber = _phoneNumber,
				SmsAccountAlias = _smsAccountAlias,
				SmtpServerAlias = _smtpServerAlias,
				MaxNumberOfTriesCheckMainResponse = _maxNumberOfTriesBeforeTakeOver,
				MaxNumberOfTriesCheckBackupResponse = _maxNumberOfTriesCheckResponse,
				MaxNumberOfTriesCheckRows = _maxNumberOfTriesCheckRows,
				MaxNumberOfTriesCheckTaskStatus = _maxNumberOfTriesCheckTaskStatus,
				TimeIntervalCheckMainResponse = _timeIntervalBeforeTakeOver,
				TimeIntervalCheckBackupResponse = _timeIntervalCheckResponse,
				TimeIntervalCheckTaskStatus = _timeIntervalCheckTaskStatus,
				TimeIntervalCheckRows = _timeIntervalCheckRows,
				TimeIntervalCheckBackupServers = _timeIntervalCheckBackupServers,
				AnswerTimeOut = _answerTimeOut,
				ActiveOutputQueueSize = _activeOutputQueueSize,
				UseMultiAse = UseMultiAse				
			};
		}
		#endregion
	}
}
