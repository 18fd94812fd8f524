/*
 * Represents one alert message and tracks how it is sent over email, SMS, smartphone and
 * social-media channels. XmlSource parses the incoming alert XML. Elements this class does not
 * handle are passed to the derived class through ReadXmlElement and ReadXmlElementInnerText. For
 * each language item, the Build*Messages methods store per-channel output as base64 text in an XML
 * string, and ParseOutput reads such a string back into the items. Channel jobs are registered
 * through the Add*Job methods, their errors are stamped with MessageId and re-raised on
 * ErrorEvent, and UpdateCountAndErrors* moves their done and failed totals into the CountOf*
 * counters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Alerts.Content;
using Cylerio.ASE.DataModel.Alerts.Location;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.ASE.DataModel.Sms;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.CommonLibrary.DataObjects;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
	/// <summary>
	/// Base class for the Alert class.
	/// Implements some functions and properties used by this class.
	/// Cannot be instantiated as an abstract class.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class AlertMessageBase : NotifyPropertyChangedObject
	{
		/// <summary>
		/// Pending jobs per channel; the Add*Job methods fill these without duplicates, and
		/// UpdateCountAndErrors empties the email, SMS and social-media lists once their counts
		/// have been added up.
		/// </summary>
		private readonly List<IJob> _emailJobList;
		private readonly List<IJob> _smsJobList;
		private readonly List<IJob> _smartphoneJobList;
		private readonly List<IJob> _socialMediaJobList;

		#region Count class variables
		/// <summary>
		/// Running totals of sent, failed and total outputs per channel; GetAlertInfo writes them
		/// out and SetValues can replace them, including with null.
		/// </summary>
		private CountOfOutputs _countOfIphones = new CountOfOutputs();
		private CountOfOutputs _countOfAndroids = new CountOfOutputs();
		private CountOfOutputs _countOfWindowsPhones = new CountOfOutputs();
		private CountOfOutputs _countOfWindowsApps = new CountOfOutputs();
		private CountOfOutputs _countOfSms = new CountOfOutputs();
		private CountOfOutputs _countOfEmails = new CountOfOutputs();
		private CountOfOutputs _countOfSocialMedia = new CountOfOutputs();
		#endregion

		/// <summary>
		/// Per-language content of the alert, filled by derived classes; ParseOutput writes decoded
		/// outputs back into these items and the Get*Message methods look them up by country and
		/// language.
		/// </summary>
		protected readonly List<LanguageItemBase> LanguageItemList = new List<LanguageItemBase>();

		#region private variablesAndAutoProperties
		private int _id;
		private string _messageId;
		private AlertStatus _status;
		private string _xmlSource;
		private DateTime _dateTimeStart;
		private DateTime _dateTimeStop;

		/// <summary>
		/// The parsed Gis object and its XML text; the GisItemXml setter keeps the two in step, and
		/// RebuildGisItemXml regenerates the text from the object.
		/// </summary>
		private Gis _gisItem;
		private string _gisItemXml;

		#endregion

		#region public variablesAndAutoProperties
        // ReSharper disable MemberCanBePrivate.Global
		public int DomainId { get; set; }
		/// <summary>
		/// Set from the DomainId element when XmlSource is parsed, and by the constructor that
		/// takes msDomainId.
		/// </summary>
		public int MsDomainId { get; set; }

		public string MessageId
		{
			get { return _messageId; }
			set { _messageId = value; }
		}

		public ProgramType Program { get; set; }

		/// <summary>
		/// Null entries are skipped, so an empty list or one holding only nulls counts as finished
		/// (0 done == 0 total). The list is also empty right after UpdateCountAndErrorsEmails, so
		/// this then reads true.
		/// </summary>
		public bool AreEmailJobsFinished
		{
			get
			{
				var countOfJobsDone = 0;
				var totalCountOfJobs = 0;
				// The explicit EmailJob type in the foreach casts each IJob, so the list is
				// expected to hold only EmailJob instances.
				foreach (EmailJob emailjob in _emailJobList)
				{
					if (emailjob == null)
						continue;

					totalCountOfJobs++;
					if (emailjob.IsJobDone)
						countOfJobsDone++;
				}

				return (countOfJobsDone == totalCountOfJobs);
			}
		}

		/// <summary>
		/// Same rule as AreEmailJobsFinished: nulls are skipped and an empty list counts as
		/// finished.
		/// </summary>
		public bool AreSmsJobsFinished
		{
			get
			{
				var countOfJobsDone = 0;
				var totalCountOfJobs = 0;
				foreach (SmsJob smsJob in _smsJobList)
				{
					if (smsJob == null)
						continue;

					totalCountOfJobs++;
					if (smsJob.IsJobDone)
						countOfJobsDone++;
				}

				return (countOfJobsDone == totalCountOfJobs);
			}
		}

		public bool IsPreview { get; set; }

		public Gis GisItem
		{
			get { return (_gisItem); }
			set {
                _gisItem = value;
			}
		}

		/// <summary>
		/// Setting the XML also deserializes it into GisItem. A null or empty value, or one that
		/// Gis.Deserialize turns into null, changes only the string and leaves the previous GisItem
		/// in place.
		/// </summary>
		public string GisItemXml
		{
			get { return (_gisItemXml); }
			set
			{
				_gisItemXml = value;
				
				if (!String.IsNullOrEmpty(_gisItemXml))
				{
					// The reader reads the XML text just assigned; XmlSource hands over the whole
					// Gis element taken with ReadOuterXml.
					var reader = XmlReader.Create(new StringReader(_gisItemXml));

					// Parse Gis XML block
					var input = Gis.Deserialize(reader);
					if (input != null)
					{
						_gisItem = input;
					}
				}
			}
		}

		public int? SmsAccountId { get; set; }
		public string SmsAccountFrom { get; set; }

		public string OutputSms { get; set; }
		public string OutputEmail { get; set; }
		public string OutputSmartphone{ get; set; }

        // ReSharper restore MemberCanBePrivate.Global

		#endregion

		#region public statics

        /// <summary>
        /// Gets the textual representation of a status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns>Textual representation of a status.</returns>
        public static string GetStatusString(AlertStatus status)
		{
			// Any status other than Running, Completed or Failed falls through to this default.
			var result = "Unknown";

			switch (status)
			{
			    case AlertStatus.Running:
			        result = "Running";
			        break;
			    case AlertStatus.Completed:
			        result = "Completed";
			        break;
			    case AlertStatus.Failed:
			        result = "Failed";
			        break;
			}

			return (result);
		}
		#endregion

		/// <summary>
		/// Chains to the parameterless constructor first, so the job lists, start time and Running
		/// status exist before the ids are set.
		/// </summary>
		protected AlertMessageBase(int msDomainId, string messageId) : this()
		{
			MsDomainId = msDomainId;
			_messageId = messageId;
		}

        protected AlertMessageBase() 
        {
			_emailJobList = new List<IJob>();
			_smsJobList = new List<IJob>();
			_smartphoneJobList = new List<IJob>();
			_socialMediaJobList = new List<IJob>();
            // Local time of construction; SetValues or the DateTimeStart setter may overwrite it.
            _dateTimeStart = DateTime.Now;
            _status = AlertStatus.Running;
        }

        #region Properties

        public int Id
        {
            get { return (_id); }
            set { _id = value; }
        }

	    public AlertStatus Status
	    {
            get { return _status; }
            set {
		        _status = value;
		    }
        }
      
        /// <summary>
        /// When the start time changes, DateTimeStop goes back to MinValue so a stop time from an
        /// earlier run does not stay next to a new start. Assigning the same value leaves the stop
        /// time alone.
        /// </summary>
        public DateTime DateTimeStart
        {
            get { return (_dateTimeStart); }
            set
            {
				if(_dateTimeStart != value)
				{
					_dateTimeStart = value;
					// reset DateTimeStop
					_dateTimeStop = DateTime.MinValue;
				}
            }
        }

		public DateTime DateTimeStop
		{
			get { return (_dateTimeStop); }
			set { _dateTimeStop = value; }
		}

        /// <summary>
        /// Setting the source also parses it at once: Id attributes, Gis and a few known text
        /// elements are handled here, and everything else goes to the abstract Read* hooks. An
        /// exception at one node is logged and parsing moves on to the next node, so a bad value
        /// drops only that field.
        /// </summary>
        public string XmlSource
        {
            get { return (_xmlSource); }
            set
            {
                _xmlSource = value;

                if (String.IsNullOrEmpty(_xmlSource)) return;

                // Comments, processing instructions and whitespace nodes are skipped, so text
                // nodes seen below hold real element content only.
                var settings = new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true, IgnoreWhitespace = true };

                var reader = XmlReader.Create(new StringReader(_xmlSource), settings);

                // Remembers the name of the most recent start element so the text or CDATA node
                // after it can be routed by that name.
                string elName = null;
                bool nextNodeIsRead = false;
                // When ReadOuterXml has already moved the reader to the next node, Read must be
                // skipped once or that node would be lost.
                while (nextNodeIsRead || reader.Read())
                {
                    nextNodeIsRead = false;
                    try
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            elName = reader.Name;

                            switch (elName)
                            {
                                case "Alert":
                                case "Message":
                                case "EmailMessage":
                                    // MoveToAttribute puts the reader on the attribute, so
                                    // ReadContentAsString returns the attribute value. The next
                                    // Read then continues with the element's content.
                                    if (reader.MoveToAttribute("Id"))
                                    {
                                        var msgId = reader.ReadContentAsString();

                                        MessageId = msgId;
                                        // The check is case-insensitive, so "Preview" and
                                        // "PREVIEW" also mark the alert as a preview.
                                        if (msgId.ToLower() == "preview")
                                            IsPreview = true;
                                    }
                                    break;
                                case "Gis":
                                    var gisItemXml = reader.ReadOuterXml();
                                    // GisItemXml is set here, and GisItem value object (instance of Gis class) is set in override setter for GisItemXml
                                    GisItemXml = gisItemXml;
                                    // ReadOuterXml has moved the reader on to the node after the Gis element
                                    nextNodeIsRead = true;
                                    break;
                                default:
                                    ReadXmlElement(reader);
                                    break;
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.CDATA ||
                                 reader.NodeType == XmlNodeType.Text)
                        {
                            switch (elName)
                            {
                                case "DomainId":
                                    // The DomainId element fills MsDomainId, not DomainId.
                                    // XmlConvert throws on text that is not an integer, and the
                                    // catch below logs it.
                                    MsDomainId = XmlConvert.ToInt32(reader.Value);
                                    break;
                                case "SmsAccountId":
                                    SmsAccountId = XmlConvert.ToInt32(reader.Value);
                                    break;
                                case "SmsAccountFrom":
                                    SmsAccountFrom = reader.Value;
                                    break;
                                case "OutputEmail":
                                    OutputEmail = reader.Value;
                                    break;
                                default:
                                    // Text of any element not listed above goes to the derived
                                    // class together with the element name.
                                    ReadXmlElementInnerText(reader, elName);
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
            }
        }

        public CountOfOutputs CountOfSms
        {
            get { return (_countOfSms); }
            set { _countOfSms = value; }
        }

        public CountOfOutputs CountOfEmails
        {
            get { return (_countOfEmails); }
            set { _countOfEmails = value; }
        }

        public CountOfOutputs CountOfIphones
        {
            get { return _countOfIphones; }
            set { _countOfIphones = value; }
        }

		public CountOfOutputs CountOfWindowsApps
		{
			get { return _countOfWindowsApps; }
			set { _countOfWindowsApps = value; }
		}

		public CountOfOutputs CountOfWindowsPhones
		{
			get { return _countOfWindowsPhones; }
			set { _countOfWindowsPhones = value; }
		}

		public CountOfOutputs CountOfAndroids
		{
			get { return _countOfAndroids; }
			set { _countOfAndroids = value; }
		}

        public CountOfOutputs CountOfSocialMedia
        {
			get { return _countOfSocialMedia; }
			set { _countOfSocialMedia = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Raised for errors added with AddError and for job errors forwarded by
        /// HandleJobErrorEvent, each with its Id set to MessageId.
        /// </summary>
        public event EventHandler<IErrorEventArgs> ErrorEvent;

        /// <summary>
        /// Always stamps the error with MessageId, even when sendEvent is false and no event is
        /// raised.
        /// </summary>
        public void AddError(IError error, bool sendEvent = true)
        {
            error.Id = _messageId;
            if (sendEvent)
            {
                OnErrorEvent(new IErrorEventArgs(error));
            }
        }

        /// <summary>
        /// A job already in the list is ignored, so its error handler is attached only once. Errors
        /// the job raises from now on are forwarded through HandleJobErrorEvent.
        /// </summary>
        public void AddEmailJob(IJob job)
		{
			if (!_emailJobList.Contains(job))
			{
				_emailJobList.Add(job);
				job.ErrorEvent += HandleJobErrorEvent;
			}
		}

		public void AddSmsJob(IJob job)
		{
			if (!_smsJobList.Contains(job))
			{
				_smsJobList.Add(job);
				job.ErrorEvent += HandleJobErrorEvent;
			}
		}

		/// <summary>
		/// Unlike email and SMS jobs, no handler is attached here. Only the errors already in
		/// job.ErrorList when the job is added are forwarded.
		/// </summary>
		public void AddSmartphoneJob(IJob job)
		{
			if (!_smartphoneJobList.Contains(job))
			{
				_smartphoneJobList.Add(job);
				foreach (var error in job.ErrorList)
				{
					HandleJobErrorEvent(this, new IErrorEventArgs(error));
				}
			}
		}

		/// <summary>
		/// As with smartphone jobs, only the errors already present in ErrorList are forwarded,
		/// once, when the job is first added.
		/// </summary>
		public void AddSocialMediaJob(IJob job)
		{
			if (!_socialMediaJobList.Contains(job))
			{
				_socialMediaJobList.Add(job);
				foreach (var error in job.ErrorList)
				{
					HandleJobErrorEvent(this, new IErrorEventArgs(error));
				}
			}
		}		

        /// <summary>
        /// Records the stop time and marks the alert Completed; Failed has to be set through Status
        /// instead.
        /// </summary>
        public void StopAlert()
        {
            DateTimeStop = DateTime.Now;
            Status = AlertStatus.Completed;
        }

        /// <summary>
        /// Writes the status, then the sent, failed and total values for each channel whose counter
        /// is not null, then start and stop times. Times use invariant "M/d/yyyy h:mm:ss tt"
        /// (12-hour clock with AM/PM), and an unset stop time prints as DateTime.MinValue.
        /// </summary>
        public void GetAlertInfo(ref XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString(TagLibrary.CurrentStatusTag, Status.ToString());
            if (_countOfEmails != null)
			{
                xmlWriter.WriteElementString(TagLibrary.SendEmailTag, _countOfEmails.Send.ToString());
			    xmlWriter.WriteElementString(TagLibrary.ErrorEmailTag, _countOfEmails.Failed.ToString());
			    xmlWriter.WriteElementString(TagLibrary.TotalEmailTag, _countOfEmails.Total.ToString());
			}
			if (_countOfSms != null)
			{
			    xmlWriter.WriteElementString(TagLibrary.SendSmsTag, _countOfSms.Send.ToString());
			    xmlWriter.WriteElementString(TagLibrary.ErrorSmsTag, _countOfSms.Failed.ToString());
			    xmlWriter.WriteElementString(TagLibrary.TotalSmsTag, _countOfSms.Total.ToString());
			}
			if (_countOfIphones != null)
			{
			    xmlWriter.WriteElementString(TagLibrary.SendIphoneTag, _countOfIphones.Send.ToString());
			    xmlWriter.WriteElementString(TagLibrary.ErrorIphoneTag, _countOfIphones.Failed.ToString());
			    xmlWriter.WriteElementString(TagLibrary.TotalIphoneTag, _countOfIphones.Total.ToString());

			}
			if (_countOfAndroids != null)
			{
			    xmlWriter.WriteElementString(TagLibrary.SendAndroidTag, _countOfAndroids.Send.ToString());
			    xmlWriter.WriteElementString(TagLibrary.ErrorAndroidTag, _countOfAndroids.Failed.ToString());
			    xmlWriter.WriteElementString(TagLibrary.TotalAndroidTag, _countOfAndroids.Total.ToString());
			}
			if (_countOfWindowsApps != null)
			{
			    xmlWriter.WriteElementString(TagLibrary.SendWindowsAppTag, _countOfWindowsApps.Send.ToString());
			    xmlWriter.WriteElementString(TagLibrary.ErrorWindowsAppTag, _countOfWindowsApps.Failed.ToString());
                xmlWriter.WriteElementString(TagLibrary.TotalWindowsAppTag, _countOfWindowsApps.Total.ToString());
            }
			if (_countOfWindowsPhones != null)
			{
			    xmlWriter.WriteElementString(TagLibrary.SendWindowsPhoneTag, _countOfWindowsPhones.Send.ToString());
			    xmlWriter.WriteElementString(TagLibrary.ErrorWindowsPhoneTag, _countOfWindowsPhones.Failed.ToString());
			    xmlWriter.WriteElementString(TagLibrary.TotalWindowsPhoneTag, _countOfWindowsPhones.Total.ToString());
			}
			if (_countOfSocialMedia != null)
			{
			    xmlWriter.WriteElementString(TagLibrary.SendSocialMediaTag, _countOfSocialMedia.Send.ToString());
			    xmlWriter.WriteElementString(TagLibrary.ErrorSocialMediaTag, _countOfSocialMedia.Failed.ToString());
			    xmlWriter.WriteElementString(TagLibrary.TotalSocialMediaTag, _countOfSocialMedia.Total.ToString());
			}
			xmlWriter.WriteElementString(TagLibrary.DateTimeStartedTag, DateTimeStart.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
			xmlWriter.WriteElementString(TagLibrary.DateTimeEndedTag, DateTimeStop.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
        }

		/// <summary>
		/// This procedure will set the properties of the Alert class with given parameters <paramref name="id"/>, <paramref name="domainId"/>, <paramref name="messageId"/>,  <paramref name="status"/>, <paramref name="additionalInformation"/>, <paramref name="xmlSource"/>, <paramref name="dateTimeStart"/>, <paramref name="dateTimeStop"/>, <paramref name="countOfEmails"/>, countOfSms, and countOfDivices.
		/// This method would be used after an alert has been parsed from a database.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="domainId"></param>
		/// <param name="messageId"></param>
		/// <param name="status"></param>
		/// <param name="additionalInformation"></param>
		/// <param name="xmlSource"></param>
		/// <param name="dateTimeStart"></param>
		/// <param name="dateTimeStop"></param>
		/// <param name="countOfEmails"></param>
		/// <param name="countOfSmses"></param>
		/// <param name="countOfIphones"></param>
		/// <param name="countOfAndroids"></param>
		/// <param name="countOfWindowsPhones"></param>
		/// <param name="countOfWindowsApps"></param>
		/// <param name="countOfSocialMedia"></param>
		/// <param name="gisItemXml"></param>
		/// <param name="smsAccountId"></param>
		public void SetValues(
			int id, int domainId, string messageId, AlertStatus status, string additionalInformation, string xmlSource,
			string outputSms, string outputEmail, string outputSmartphone,
			DateTime dateTimeStart, DateTime dateTimeStop,
			CountOfOutputs countOfEmails, CountOfOutputs countOfSmses,
			CountOfOutputs countOfIphones, CountOfOutputs countOfAndroids,
			CountOfOutputs countOfWindowsPhones, CountOfOutputs countOfWindowsApps, CountOfOutputs countOfSocialMedia,
			string gisItemXml,
			int? smsAccountId, string smsAccountFrom
		)
        {
            // Fields are set directly, so the XmlSource parser and the DateTimeStart reset are
            // both skipped. GisItemXml goes through its setter so the Gis object is rebuilt, and
            // ParseOutputs runs last, after the Output* strings are in place.
            _id = id;

            // Here domainId fills DomainId, whereas the XmlSource parser and the constructor fill
            // MsDomainId.
            DomainId = domainId;
            _messageId = messageId;

            _status = status;

            _xmlSource = xmlSource;

			OutputEmail = outputEmail;
			OutputSms = outputSms;
            OutputSmartphone = outputSmartphone;

            _dateTimeStart = dateTimeStart;
            _dateTimeStop = dateTimeStop;

            // Counters may arrive as null; GetAlertInfo skips null counters, but
            // UpdateCountAndErrors* expects its counter to exist.
            _countOfEmails = countOfEmails;
            _countOfSms = countOfSmses;

            _countOfIphones = countOfIphones;
            _countOfAndroids = countOfAndroids;
            _countOfWindowsApps = countOfWindowsApps;
            _countOfWindowsPhones = countOfWindowsPhones;
            _countOfSocialMedia = countOfSocialMedia;

			GisItemXml = gisItemXml;

			SmsAccountId = smsAccountId;
			SmsAccountFrom = smsAccountFrom;

			ParseOutputs();
        }

		public void UpdateCountAndErrorsEmails()
		{
			UpdateCountAndErrors(_emailJobList, _countOfEmails);
		}

		public void UpdateCountAndErrorsSmses()
		{
			UpdateCountAndErrors(_smsJobList, _countOfSms);
		}

        public void UpdateCountAndErrorsSocialMedia()
        {
			UpdateCountAndErrors(_socialMediaJobList, _countOfSocialMedia);
        }

		/// <summary>
		/// Adds each job's counts to the counter, then clears the list, so calling again does not
		/// count them twice. Example: jobs with DoneListCount 3 and 4 and DoneWithErrorListCount 1
		/// and 0 add 7 to Send and 1 to Failed.
		/// </summary>
		private static void UpdateCountAndErrors(List<IJob> jobList, CountOfOutputs countOfOutputs)
		{
			foreach (var job in jobList)
			{
				countOfOutputs.Failed += job.DoneWithErrorListCount;
				countOfOutputs.Send += job.DoneListCount;
			}
			jobList.Clear();
		}

		/// <summary>
		/// Returns null when no language item is chosen. An ApplicationException from
		/// GetBestMatchLanguageItem is passed on to the caller.
		/// </summary>
		public string GetSmsMessage(string countryCode, string languageCode)
		{
			var languageItem = GetBestMatchLanguageItem(countryCode, languageCode);
			if (languageItem != null)
				return languageItem.OutputSms;
			else
				return null;
		}

		/// <summary>
		/// A mail is built only when the chosen item has both a body and a subject; otherwise the
		/// result is null.
		/// </summary>
		public MailMessage GetEmailMessage(string countryCode, string languageCode)
		{
			var languageItem = GetBestMatchLanguageItem(countryCode, languageCode);
			if (languageItem != null && !string.IsNullOrEmpty(languageItem.OutputEmail) && !string.IsNullOrEmpty(languageItem.SubjectEmail))
				return LanguageItemBase.CreateEmailMessage(languageItem.OutputEmail, languageItem.SubjectEmail);
			else
				return null;
		}

		/// <summary>
		/// A SmartphoneKind not listed in the switch, or no matching item, gives null.
		/// </summary>
		public string GetSmartphoneMessage(string countryCode, string languageCode, SmartphoneKind kind)
		{
			var languageItem = GetBestMatchLanguageItem(countryCode, languageCode);
			if (languageItem != null)
				switch (kind)
				{
					case SmartphoneKind.Android:
						return languageItem.OutputAndroid;
					case SmartphoneKind.Iphone:
						return languageItem.OutputIphone;
					case SmartphoneKind.WindowsApp:
						return languageItem.OutputWindowsApp;
					case SmartphoneKind.WindowsPhone:
						return languageItem.OutputWindowsPhone;
				}
			
			return null;
		}


        /// <summary>
        /// Takes out the TweetId of an messages bestMatch LanguageItem.
        /// </summary>
        public string GetTweetId(string countryCode, string languageCode)
        {
            var languageItem = GetBestMatchLanguageItem(countryCode, languageCode);
            if (languageItem != null)
                return (languageItem.TweetId);
            else
                return null;

        }
		
		/// <summary>
		/// Build the XML string used for communication with the <see cref="Cylerio.ASE.Services"/>, which
		/// will perform the actual sending of the sms alert messages.
		/// </summary>
		public virtual void BuildSmsMessages()
		{
			// Runs only once: if OutputSms already holds text, for example restored through
			// SetValues, it is kept and nothing is rebuilt.
			if (!string.IsNullOrEmpty(OutputSms))
				return;
			// Build XML representation of outputs
			var stringWriter = new StringWriter();
			var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, OmitXmlDeclaration = true };
			using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
			{
				// Each LanguageItem element holds CountryCode, LanguageCode and, when the item
				// builds a message, an Output element with the UTF-8 text in base64. ParseOutput
				// reads this format back.
				writer.WriteStartElement(TagLibrary.LanguageItemsTag);
				foreach (var languageItem in LanguageItemList)
				{
					writer.WriteStartElement("LanguageItem");
					writer.WriteElementString("CountryCode", languageItem.CountryCode);
					writer.WriteElementString("LanguageCode", languageItem.LanguageCode);
					var output = languageItem.BuildSmsMessage();
					if (output != null)
					{
						// Base64 turns any message text, including markup, into plain characters
						// that can sit safely in an XML element.
						var base64Bytes = Encoding.UTF8.GetBytes(output);
						writer.WriteElementString("Output", Convert.ToBase64String(base64Bytes));
					}
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}
			OutputSms = stringWriter.ToString();
		}

		public virtual void BuildSmartphoneMessages(SmartphoneConfigSettings smartphoneConfigSettings)
		{
			// Skipped when OutputSmartphone is already set, the same as BuildSmsMessages.
			if (!string.IsNullOrEmpty(OutputSmartphone))
				return;
			// Build XML representation of outputs
			var stringWriter = new StringWriter();
			var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, OmitXmlDeclaration = true };
			using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
			{
				writer.WriteStartElement(TagLibrary.LanguageItemsTag);
				foreach (var languageItem in LanguageItemList)
				{
					writer.WriteStartElement("LanguageItem");
					writer.WriteElementString("CountryCode", languageItem.CountryCode);
					writer.WriteElementString("LanguageCode", languageItem.LanguageCode);
					// Each of the four smartphone kinds gets its own base64 element. A kind whose
					// builder returns null is left out of the item, and ParseOutput then leaves
					// that output unchanged.
					var output = languageItem.BuildSmartphoneMessage(SmartphoneKind.Iphone, smartphoneConfigSettings);
                    if (output != null)
                    {
                        var base64Bytes = Encoding.UTF8.GetBytes(output);
                        writer.WriteElementString("OutputIphone", Convert.ToBase64String(base64Bytes));
                    }

					output = languageItem.BuildSmartphoneMessage(SmartphoneKind.Android, smartphoneConfigSettings);
                    if (output != null)
                    {
                        var base64Bytes = Encoding.UTF8.GetBytes(output);
                        writer.WriteElementString("OutputAndroid", Convert.ToBase64String(base64Bytes));
                    }

					output = languageItem.BuildSmartphoneMessage(SmartphoneKind.WindowsApp, smartphoneConfigSettings);
                    if (output != null)
                    {
                        var base64Bytes = Encoding.UTF8.GetBytes(output);
                        writer.WriteElementString("OutputWindowsApp", Convert.ToBase64String(base64Bytes));
                    }

					output = languageItem.BuildSmartphoneMessage(SmartphoneKind.WindowsPhone, smartphoneConfigSettings);
                    if (output != null)
                    {
                        var base64Bytes = Encoding.UTF8.GetBytes(output);
                        writer.WriteElementString("OutputWindowsPhone", Convert.ToBase64String(base64Bytes));
                    }
					
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}
			OutputSmartphone = stringWriter.ToString();
		}

		/// <summary>
		/// Builds the e-mail of each language item with the domain e-mail settings of the given kind of message
		/// </summary>
		protected void BuildEmailMessages(List<DomainEmailSettings> domainEmailSettings, int? defaultDomainEmailSettingsId, ConfigurationSettings configurationSettings, MessageType kind)
		{
			// Skipped when OutputEmail is already set. Each built mail's body is stored
			// base64-encoded and its subject as plain text next to it.
			if (!string.IsNullOrEmpty(OutputEmail))
				return;
			var stringBuilder = new StringBuilder();
			var writerSettings = new XmlWriterSettings { Encoding = Encoding.UTF8, OmitXmlDeclaration = true };
			using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, writerSettings))
			{
				xmlWriter.WriteStartElement(TagLibrary.LanguageItemsTag);
				foreach (var languageItem in LanguageItemList)
				{
					xmlWriter.WriteStartElement(TagLibrary.LanguageItemTag);
					xmlWriter.WriteElementString(TagLibrary.CountryCodeTag, languageItem.CountryCode);
					xmlWriter.WriteElementString(TagLibrary.LanguageCodeTag, languageItem.LanguageCode);
					MailMessage mailMessage = languageItem.BuildEmailMessage(domainEmailSettings, defaultDomainEmailSettingsId, configurationSettings, kind);
					if (mailMessage != null)
					{
						byte[] array = Encoding.UTF8.GetBytes(mailMessage.Body);
						xmlWriter.WriteElementString(TagLibrary.OutputTag, Convert.ToBase64String(array));
						xmlWriter.WriteElementString(TagLibrary.SubjectTag, mailMessage.Subject);
						// The MailMessage is only needed for its body and subject, so it is
						// disposed as soon as they are written.
						mailMessage.Dispose();
					}
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}
			OutputEmail = stringBuilder.ToString();
		}

		/// <summary>
		/// Exact, case-sensitive match on both codes; two nulls count as equal. Returns the first
		/// match, or null.
		/// </summary>
		protected LanguageItemBase GetLanguageItem(string countryCode, string languageCode)
		{
			foreach (var languageItem in LanguageItemList)
			{
				if (languageItem.CountryCode == countryCode && languageItem.LanguageCode == languageCode)
					return languageItem;
			}
			return null;
		}

		/// <summary>
		/// Match order when both codes are given: exact pair among non-empty items, then language
		/// only, then country only, else throw. Example: with items (DK, da) and (GB, en), asking
		/// for (US, en) has no exact match and returns (GB, en) by language.
		/// </summary>
		protected LanguageItemBase GetBestMatchLanguageItem(string countryCode, string languageCode)
		{
			// A single empty item serves as the catch-all content and is returned whatever codes
			// are asked for.
			if (LanguageItemList.Count == 1 && LanguageItemList[0].IsEmpty)
				return (LanguageItemList[0]);

			if (!String.IsNullOrEmpty(countryCode) && !String.IsNullOrEmpty(languageCode))
			{
				var matchingLanguageItem = LanguageItemList.Where(alertLanguageItem => !alertLanguageItem.IsEmpty).FirstOrDefault(alertLanguageItem => alertLanguageItem.LanguageCode == languageCode && alertLanguageItem.CountryCode == countryCode);
				if (matchingLanguageItem != null)
					return matchingLanguageItem;
				matchingLanguageItem = LanguageItemList.Where(alertLanguageItem => !string.IsNullOrEmpty(alertLanguageItem.LanguageCode)).FirstOrDefault(alertLanguageItem => alertLanguageItem.LanguageCode == languageCode);
				if (matchingLanguageItem != null)
					return matchingLanguageItem;
				matchingLanguageItem = LanguageItemList.Where(alertLanguageItem => !string.IsNullOrEmpty(alertLanguageItem.CountryCode)).FirstOrDefault(alertLanguageItem => alertLanguageItem.CountryCode == countryCode);
				if (matchingLanguageItem != null)
					return matchingLanguageItem;
				throw new ApplicationException("No match found for given country code: " + countryCode + " and language code: " + languageCode);
			}
			
			// With only a language code, an item with that language is returned, or an exception
			// is thrown.
			if (!string.IsNullOrEmpty(languageCode))
			{
				var matchingLanguageItem = LanguageItemList.Where(alertLanguageItem => !string.IsNullOrEmpty(alertLanguageItem.LanguageCode)).FirstOrDefault(alertLanguageItem => alertLanguageItem.LanguageCode == languageCode);
				if (matchingLanguageItem != null)
					return matchingLanguageItem;
				throw new ApplicationException("No match found for given language code: " + languageCode);
			}
			
			if (!string.IsNullOrEmpty(countryCode))
			{
				// With only a country code, only items that also have a language count. If more
				// than one matches, the choice is ambiguous and null is returned. Exactly one
				// match is returned, and none throws.
				var matchingLanguageItems = LanguageItemList.Where(alertLanguageItem => !string.IsNullOrEmpty(alertLanguageItem.LanguageCode) && alertLanguageItem.CountryCode == countryCode).ToList();
				if (matchingLanguageItems.Count > 1)
					return null;
					
				if (matchingLanguageItems.Count == 1)
					return matchingLanguageItems[0];
				
				throw new ApplicationException("No match found for given country code: " + countryCode);
			}

			// No codes given and no single empty item: nothing can be chosen, so the result is
			// null.
			return null;
		}

        /// <summary>
        /// Reads the XML made by the Build*Messages methods and writes the decoded outputs into
        /// existing language items. The type decides which fields are filled: Output goes to SMS or
        /// email, and the four per-kind elements go to smartphones. An exception at one node, such
        /// as bad base64, is logged and reading goes on.
        /// </summary>
        protected void ParseOutput(string input, OutputType type)
        {
            if (String.IsNullOrEmpty(input))
                return;
            string output = null;
            string languageCode = null;
            string countryCode = null;
            string subject = null;
            string outputAndroid = null;
            string outputIphone = null;
            string outputWindowsApp = null;
            string outputWindowsPhone = null;
            var stringReader = new StringReader(input);
            var reader = XmlReader.Create(stringReader);

            string elName = null;
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Only the element name is kept; the text node after it supplies the
                        // value, so an empty element leaves the previous value in place.
                        elName = reader.Name;
                    }
                    else if (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text)
                    {
                        switch (elName)
                        {
                            case "Output":
                                output = reader.Value;
                                break;
                            case "OutputAndroid":
                                outputAndroid = reader.Value;
                                break;
                            case "OutputIphone":
                                outputIphone = reader.Value;
                                break;
                            case "OutputWindowsApp":
                                outputWindowsApp = reader.Value;
                                break;
                            case "OutputWindowsPhone":
                                outputWindowsPhone = reader.Value;
                                break;
                            case "LanguageCode":
                                languageCode = reader.Value;
                                break;
                            case "CountryCode":
                                countryCode = reader.Value;
                                break;
                            case "Subject":
                                subject = reader.Value;
                                break;
                        }
                    }
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "LanguageItem":
                                {
                                    // Items in the XML whose codes match no entry in
                                    // LanguageItemList are skipped without error.
                                    var alertLanguageItem = GetLanguageItem(countryCode, languageCode);
                                    if (alertLanguageItem != null)
                                    {
                                        if (!String.IsNullOrEmpty(output))
                                        {
                                            var outputData = Convert.FromBase64String(output);
                                            if (type == OutputType.Sms)
                                                alertLanguageItem.OutputSms = Encoding.UTF8.GetString(outputData);
                                            if (type == OutputType.Email)
                                            {
                                                alertLanguageItem.OutputEmail = Encoding.UTF8.GetString(outputData);
                                                // The subject is only used for email; for SMS it is
                                                // read but ignored.
                                                alertLanguageItem.SubjectEmail = subject;
                                            }
                                        }

                                        if (type == OutputType.Smartphone)
                                        {
                                            if (!String.IsNullOrEmpty(outputAndroid))
                                            {
                                                var outputAndroidData = Convert.FromBase64String(outputAndroid);
                                                alertLanguageItem.OutputAndroid = Encoding.UTF8.GetString(outputAndroidData);
                                            }

                                            if (!String.IsNullOrEmpty(outputIphone))
                                            {
                                                var outputIphoneData = Convert.FromBase64String(outputIphone);
                                                alertLanguageItem.OutputIphone = Encoding.UTF8.GetString(outputIphoneData);
                                            }

                                            if (!String.IsNullOrEmpty(outputWindowsApp))
                                            {
                                                var outputWindowsAppData = Convert.FromBase64String(outputWindowsApp);
                                                alertLanguageItem.OutputWindowsApp = Encoding.UTF8.GetString(outputWindowsAppData);
                                            }

                                            if (!String.IsNullOrEmpty(outputWindowsPhone))
                                            {
                                                var outputWindowsPhoneData = Convert.FromBase64String(outputWindowsPhone);
                                                alertLanguageItem.OutputWindowsPhone = Encoding.UTF8.GetString(outputWindowsPhoneData);
                                            }
                                        }
                                    }
                                    // Output and subject values are cleared after each item so
                                    // they cannot carry into the next one. The country and
                                    // language codes are not cleared, so each item relies on its
                                    // own CountryCode and LanguageCode elements to overwrite them.
                                    output = subject = outputAndroid = outputIphone = outputWindowsApp = outputWindowsPhone = null;
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Builds the GisItemXml block using the <see cref="GisItem"/> value object.
        /// </summary>
        public void RebuildGisItemXml()
        {
            // Does nothing when GisItem is null, so the existing GisItemXml text stays as it was.
            if (GisItem!=null)
            {
                using (var sw = new StringWriter())
                {
                    var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, OmitXmlDeclaration = true };
                    var writer = XmlWriter.Create(sw, settings);

                    GisItem.Serialize(ref writer);

                    // Closing the writer flushes it, so the StringWriter holds the whole
                    // serialized block before it is read.
                    writer.Close();
                    // Writes the field directly rather than the GisItemXml property, so the new
                    // XML is not parsed back into GisItem.
                    _gisItemXml = sw.ToString();
                }
            }
        }

		/// <summary>
		/// Virtual method. Parses the <see cref="Alert.XmlSource"/> to determine which devices,
		/// emails, sms's etc. which should recieve the given alert message.
		/// </summary>
		protected virtual bool GetAlertDataFromXml()
		{
			// Default does nothing and reports success; derived classes can override it.
			return (true);
		}
		#endregion

		public abstract void BuildEmailMessages(List<DomainEmailSettings> domainEmailSettings, int? defaultDomainEmailSettingsId, ConfigurationSettings configurationSettings);
		
		/// <summary>
		/// Called at the end of SetValues, after the Output* strings are set, presumably to pass
		/// them to ParseOutput.
		/// </summary>
		public abstract void ParseOutputs();

        /// <summary>
        /// Called with the reader on a start element that XmlSource does not handle itself.
        /// </summary>
        protected abstract void ReadXmlElement(XmlReader xmlReader);
        
        /// <summary>
        /// Called with the reader on a text or CDATA node, together with the name of the element
        /// that holds it.
        /// </summary>
        protected abstract void ReadXmlElementInnerText(XmlReader xmlReader, string elementName);
        
        /// <summary>
        /// Does nothing when no handler is attached to ErrorEvent.
        /// </summary>
        private void OnErrorEvent(IErrorEventArgs args)
        {
            // ReSharper disable once UseNullPropagation
            if(ErrorEvent != null)
                ErrorEvent(this, args);
        }

        /// <summary>
        /// Stamps the job's error with this alert's MessageId before re-raising it, so listeners
        /// can tell which alert the error belongs to.
        /// </summary>
        void HandleJobErrorEvent(object sender, IErrorEventArgs e)
        {
            e.Error.Id = _messageId;
            OnErrorEvent(e);
        }
	}
}
