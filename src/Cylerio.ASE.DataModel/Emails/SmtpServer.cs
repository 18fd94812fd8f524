/*
 * Represents one configured SMTP server together with a background worker that sends queued email
 * jobs through a single shared SmtpClient. AddJobToList queues a job and makes sure the worker
 * thread runs. On each pass SendMails takes a snapshot of the queue, builds a fresh copy of each
 * job's message and pulls recipients from the job in batches. SendMail sends each batch and
 * reports success, failure or retry back to the job. After repeated SmtpExceptions the worker
 * sleeps with a doubling back-off, and when the queue empties it raises SmtpServerFinishedEvent
 * once. The settings round-trip through XML and can be copied from another instance with Sync,
 * which reconfigures the client under the same lock that guards sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Emails
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SmtpServer : Cylerio.ASE.DataModel.DataObject.Id_Alias_Object, ISmtpServer, IDisposable
	{
		public event EventHandler<ItemChangedEventArgs<ISmtpServer>> SmtpServerFinishedEvent;

		/// <summary>
		/// One client serves every send. Sync reconfigures it and SendMail sends through it, both
		/// inside syncSmtpServerObject, so settings cannot change in the middle of a send.
		/// </summary>
		private readonly SmtpClient smtpClient;

		/// <summary>
		/// Guarded by syncJobListObject. The worker iterates a copy taken by GetCopy, so other
		/// threads can add or remove jobs during a pass.
		/// </summary>
		private readonly List<EmailJob> jobList;
		private Thread workerThread;

		private int _maxNumOfRecipients;
		private int _maxNumOfRecipientsInQueue;

		private readonly object syncJobListObject;
        private readonly object syncSmtpServerObject;

		/// <summary>
		/// Counts SmtpExceptions since the last back-off sleep. SendMails compares it with
		/// _maxNumOfSmtpExceptionsBeforeSleep and resets it to zero after sleeping.
		/// </summary>
		private int smtpExceptionsCount;
		private int _maxNumOfSmtpExceptionsBeforeSleep;
		private int _initialSleepTime;
		private int _maxSleepTime;
		/// <summary>
		/// Current back-off delay in milliseconds. It doubles after each back-off sleep up to
		/// _maxSleepTime, and each successful send resets it to _initialSleepTime.
		/// </summary>
		private int sleepTime;


		/// <summary>
		/// Set by Dispose and checked once per pass of SendMails, so the worker finishes its
		/// current pass before it exits.
		/// </summary>
		private bool stopThread;

		/// <summary>
		/// Makes the finished event fire once when the queue goes from having work to being empty,
		/// instead of on every idle poll.
		/// </summary>
		private bool _smtpServerFinished;

		public string Host { get; set; }

		public int Port { get; set; }

		public bool AuthenticationEnabled { get; set; }

		public string UserName { get; set; }

		public string Password { get; set; }

		public string MailFrom { get; set; }

		public bool IsDefault { get; set; }
		
		/// <summary>
		/// Checks the client's host and port, not the Host and Port properties. SetSmtpClient skips
		/// an empty host or a port that is not positive, so the client can still hold earlier
		/// values. Returns null when valid; otherwise it returns the first failing check.
		/// </summary>
		public Cylerio.ASE.DataModel.Errors.Error IsValid
		{
			get
			{
				if (string.IsNullOrEmpty(smtpClient.Host))
				{
					return new Cylerio.ASE.DataModel.Errors.Error(null, "Smtp", "Host is invalid");
				}

				if (smtpClient.Port == 0)
				{
					return new Cylerio.ASE.DataModel.Errors.Error(null, "Smtp", "Port is 0");
				}

				if (MailFrom == null)
				{
					return new Cylerio.ASE.DataModel.Errors.Error(null, "Smtp", "Sender is null");
				}

				try
				{
					// The MailAddress is built only to validate the sender. An empty or malformed
					// MailFrom throws and is reported as "Sender is invalid".
					new MailAddress(MailFrom);
				}
				catch (System.Exception)
				{
					return new Cylerio.ASE.DataModel.Errors.Error(null, "Smtp", "Sender is invalid");
				}

				return null;
			}
		}

		public int JobCount
		{
			get
			{
                lock (syncJobListObject)
				{
					return jobList.Count;
				}
			}
		}

		public SmtpServer(string host, int port, bool authenticationEnabled, string userName, string password, string mailFrom, bool isDefault, int id, int? alias,
			string name)
			: this(id,alias,name)
		{
			// A failure while configuring is logged and the object is still constructed, so
			// IsValid is the way to check the result.
			try
			{
				Host = host;
				Port = port;
				AuthenticationEnabled = authenticationEnabled;
				UserName = userName;
				Password = password;
				MailFrom = mailFrom;
				IsDefault = isDefault;

				SetSmtpClient();
			}
			catch (System.Exception e)
			{
				Logger.LogException(e);
			}
		}

		private SmtpServer(int id, int? alias, string name)
			: base(id, alias, name)
		{
			jobList = new List<EmailJob>();

			syncJobListObject = new object();
            syncSmtpServerObject = new object();

			smtpClient = new SmtpClient();
		}

		/// <summary>
		/// Empties the queue and then signals the worker to stop. It does not wait for the thread
		/// to end.
		/// </summary>
		public void Dispose()
		{
			lock (syncJobListObject)
			{
				jobList.Clear();
			}
			StopThread();
		}

		/// <summary>
		/// Supplies batch sizing and back-off limits that the worker reads on every pass, so it
		/// should be called before jobs are added. It also resets the current delay to
		/// initialSleepTime.
		/// </summary>
		public void Set(int maxNumOfRecipients, int maxNumOfRecipientsInQueue, int initialSleepTime, 
			int maxSleepTime, int maxNumOfSmtpExceptions)
		{
			_maxNumOfRecipients = maxNumOfRecipients;
			_maxNumOfRecipientsInQueue = maxNumOfRecipientsInQueue;
			_initialSleepTime = initialSleepTime;
			_maxSleepTime = maxSleepTime;
			sleepTime = initialSleepTime;
			_maxNumOfSmtpExceptionsBeforeSleep = maxNumOfSmtpExceptions;
		}

		public void StartThread()
		{
			// Starts a new background thread only when none is alive, so repeated calls while the
			// worker runs do nothing. Background threads do not keep the process alive.
			if (workerThread == null || !workerThread.IsAlive)
			{
				stopThread = false;
                workerThread = new Thread(SendMails) { IsBackground = true, Name = "SmtpServerThread" };
				workerThread.Start();
			}
		}

		public void AddJobToList(EmailJob job)
		{
			try
			{
                lock (syncJobListObject)
				{
					// A job already queued, as judged by EmailJob equality, is not added a second
					// time.
					if (!jobList.Contains(job))
					{
						jobList.Add(job);
						StartThread();
					}
				}
			}
			catch (System.Exception e)
			{
				Logger.LogException(e);
			}
		}

		public void RemoveJob(EmailJob job)
		{
            lock (syncJobListObject)
			{
				if (job != null)
				{
					jobList.Remove(job);
				}
			}
		}

		public override string ToString()
		{
			return Name;
		}


		/// <summary>
		/// Returns the first server with that Id, or null if none matches.
		/// </summary>
		public static SmtpServer GetSmtpServer(int id, IEnumerable<SmtpServer> smtpServerList)
		{
			return smtpServerList.FirstOrDefault(smtpServer => smtpServer.Id == id);
		}

		/// <summary>
		/// Booleans are written with bool.ToString ("True" or "False"), which bool.TryParse reads
		/// back. Alias is written only when it has a value. Any exception is logged and null is
		/// returned.
		/// </summary>
		public System.Xml.XmlElement SerializeObject(XmlDocument document)
		{
			try
			{
				var element = document.CreateElement("SmtpServer");

				var subElement = document.CreateElement("Id");
				subElement.InnerText = this.Id.ToString();
				element.AppendChild(subElement);

				subElement = document.CreateElement("Host");
				subElement.InnerText = this.Host;
				element.AppendChild(subElement);

				subElement = document.CreateElement("Port");
				subElement.InnerText = this.Port.ToString();
				element.AppendChild(subElement);

				subElement = document.CreateElement("AuthenticationEnabled");
				subElement.InnerText = this.AuthenticationEnabled.ToString();
				element.AppendChild(subElement);

				subElement = document.CreateElement("UserName");
				subElement.InnerText = this.UserName;
				element.AppendChild(subElement);

				subElement = document.CreateElement("Password");
				subElement.InnerText = this.Password;
				element.AppendChild(subElement);

				subElement = document.CreateElement("IsDefault");
				subElement.InnerText = this.IsDefault.ToString();
				element.AppendChild(subElement);

				subElement = document.CreateElement("MailFrom");
				subElement.InnerText = this.MailFrom;
				element.AppendChild(subElement);

				subElement = document.CreateElement("Name");
				subElement.InnerText = this.Name;
				element.AppendChild(subElement);

                if (this.Alias != null)
                {
                    subElement = document.CreateElement("Alias");
                    subElement.InnerText = this.Alias.ToString();
                    element.AppendChild(subElement);
                }

				return element;
			}
			catch (Exception exception)
			{
				Logger.LogException(exception);
			}

			return null;
		}

		/// <summary>
		/// Anything other than an element named SmtpServer returns null. A missing child keeps its
		/// default and an unparsable number becomes 0. Unknown children are ignored, and a repeated
		/// child overwrites the earlier one. A non-element child such as a comment fails the
		/// XmlElement cast; that exception is logged and null is returned.
		/// </summary>
		public static SmtpServer DeSerializeObject(XmlElement element)
		{
			try
			{
				if (element != null && element.Name == "SmtpServer")
				{
					int id = 0;
				    int? alias = null; 
					string host = "";
					int port = 0;
					bool authEnabled = false;
					string userName = "";
					string password = "";
					string mailFrom = "";
					bool isDefault = false;
				    string name = null;

					foreach (XmlElement subElement in element)
					{
						if (subElement.Name == "Id")
						{
							int.TryParse(subElement.InnerText, out id);
						}

						if (subElement.Name == "Host")
						{
							host = subElement.InnerText;
						}

						if (subElement.Name == "Port")
						{
							int.TryParse(subElement.InnerText, out port);
						}

						if (subElement.Name == "AuthenticationEnabled")
						{
							bool.TryParse(subElement.InnerText, out authEnabled);
						}

						if (subElement.Name == "UserName")
						{
							userName = subElement.InnerText;
						}

						if (subElement.Name == "Password")
						{
							password = subElement.InnerText;
						}

						if (subElement.Name == "IsDefault")
						{
							bool.TryParse(subElement.InnerText, out isDefault);
						}

						if (subElement.Name == "MailFrom")
						{
							mailFrom = subElement.InnerText;
						}

						if (subElement.Name == "Name")
						{
							name = subElement.InnerText;
						}

					    int outAlias;
                        if (subElement.Name == "Alias" && Int32.TryParse(subElement.InnerText, out outAlias))
					    {
                            alias = outAlias;
					    }
					}

					return new SmtpServer(host, port, authEnabled, userName, password, mailFrom, isDefault, id,alias, name);
				}
			}
			catch (Exception exception)
			{
				Logger.LogException(exception);
			}

			return null;
		}

		/// <summary>
		/// Copies every setting except Id from another SmtpServer and ignores any other type. The
		/// properties are assigned outside the lock; only the client update is locked.
		/// </summary>
		public override void Sync(IId_Object idObject)
		{
			SmtpServer smtpServer = idObject as SmtpServer;

			if (smtpServer != null)
			{
				Host = smtpServer.Host;
				Port = smtpServer.Port;
				UserName = smtpServer.UserName;
				Password = smtpServer.Password;
				MailFrom = smtpServer.MailFrom;
				IsDefault = smtpServer.IsDefault;
				AuthenticationEnabled = smtpServer.AuthenticationEnabled;
				Name = smtpServer.Name;
				Alias = smtpServer.Alias;
				lock (syncSmtpServerObject)
				{
					SetSmtpClient();
				}
			}
		}

		/// <summary>
		/// Gives the mail client this server's host, port and credentials
		/// </summary>
		private void SetSmtpClient()
		{
			// An empty host or a port that is not positive leaves the client's previous value in
			// place.
			if (!string.IsNullOrEmpty(Host))
			{
				smtpClient.Host = Host;
			}

			if (Port > 0)
			{
				smtpClient.Port = Port;
			}

			// Credentials are replaced on every call, so turning authentication off removes
			// earlier credentials.
			smtpClient.Credentials = AuthenticationEnabled
				                         ? new NetworkCredential(UserName, Password)
				                         : null;
		}


		private void StopThread()
		{
			stopThread = true;
		}

		/// <summary>
		/// Worker loop. The batch count per job per pass is the queue size divided by the batch
		/// size, using integer division. Example: 500 and 50 give 10 batches of up to 50
		/// recipients; 120 and 50 give 2. When the queue size is not larger than the batch size,
		/// one batch is made.
		/// </summary>
		private void SendMails()
		{
			while (!stopThread)
			{
				try
				{
					var jobs = GetCopy();

					if (jobs != null && jobs.Length > 0)
					{
						_smtpServerFinished = false;

						foreach (var job in jobs)
						{
							// A per-pass copy of the job's message, sent once per batch and
							// disposed after the job's batches.
							var message = CreateMessage(job.MailMessage);

							int maxID = 1;

							if (_maxNumOfRecipientsInQueue > _maxNumOfRecipients)
							{
								maxID = _maxNumOfRecipientsInQueue / _maxNumOfRecipients;
							}

							for (int id = 0; id < maxID; id++)
							{
								// The same message object is reused for every batch, so recipients
								// from the previous batch are removed before the next batch is
								// filled.
								if (message != null && message.Bcc != null) message.Bcc.Clear();
								if (message != null && message.To != null) message.To.Clear();
								if (message != null && message.CC != null) message.CC.Clear();

								// <= _maxNumOfRecipients
								var emailList = job.GetItemsToDo(_maxNumOfRecipients); //could be less

								if (emailList.Count > 0)
								{
									job.RaiseCounter();

                                    SendMail(message, emailList, job);

									job.LowerCounter();
								}

								// A finished job leaves the queue and its remaining batches are
								// skipped.
								if (job.IsJobDone)
								{
									RemoveJob(job);
									break; // next job
								}

							    // Back-off: once exceptions reach the threshold the worker sleeps,
							    // doubles the delay up to the cap, and resets the count. Example:
							    // initial 1000 and max 8000 give sleeps of 1000, 2000, 4000, 8000,
							    // 8000.
							    if (smtpExceptionsCount < _maxNumOfSmtpExceptionsBeforeSleep)
							    {
                                    continue;
							    }

						        Thread.Sleep(sleepTime);
						        sleepTime *= 2;

						        if (sleepTime > _maxSleepTime)
						        {
						            sleepTime = _maxSleepTime;
						        }

						        smtpExceptionsCount = 0;
							}

							if (message != null) message.Dispose();
							Thread.Sleep(1);
						}
					}
					else
					{
						// With nothing queued the event fires only on the first idle pass; after
						// that the worker polls every 10 ms.
						if (!_smtpServerFinished)
						{
							OnSmtpServerFinishedEvent(new ItemChangedEventArgs<ISmtpServer>(this));
							_smtpServerFinished = true;
						}
						Thread.Sleep(10);
					}
				}
				catch (System.Exception exception)
				{
					Logger.LogException(exception);
				}
			}
		}

		/// <summary>
		/// Sends one batch. A missing host, port, message, sender or recipient list puts the whole
		/// batch back for retry without sending.
		/// </summary>
		private void SendMail(MailMessage message, ICollection<IEmail> emailList, Job<IEmail> job)
		{
			if (emailList == null || emailList.Count == 0) return;

			// check input
			bool checkInput = false;

			if (string.IsNullOrEmpty(smtpClient.Host))
			{
				job.AddError(new Cylerio.ASE.DataModel.Errors.Error(job.Id.ToString(), "E-mail Error", "Host is invalid"));
				checkInput = true;
			}

			if (smtpClient.Port == 0)
			{
				job.AddError(new Cylerio.ASE.DataModel.Errors.Error(job.Id.ToString(), "E-mail Error", "Port is 0"));
				checkInput = true;
			}

			if (message == null)
			{
				job.AddError(new Cylerio.ASE.DataModel.Errors.Error(job.Id.ToString(), "E-mail Error", "E-mail Message is null"));
				checkInput = true;
			}
			else
			{
				if (message.From == null)
				{
					job.AddError(new Cylerio.ASE.DataModel.Errors.Error(job.Id.ToString(), "E-mail Error", "Sender is null"));
					checkInput = true;
				}

				if (message.To == null)
				{
					job.AddError(new Cylerio.ASE.DataModel.Errors.Error(job.Id.ToString(), "E-mail Error", "Recipient is null"));
					checkInput = true;
				}
			}

			if (checkInput)
			{
				job.AddToRetryList(emailList);
				return;
			}

			Exception exception = null;
			IList<IEmail> successfulItems = new List<IEmail>();

			try
			{
				foreach (var item in emailList)
				{
					try
					{

						// A single recipient goes into To. Several go into Bcc, so they do not see
						// each other's addresses.
						if (emailList.Count == 1)
						{
							message.To.Add(item.EmailAddress);
							successfulItems.Add(item);
						}
						else
						{
							bool doubleEntry = message.Bcc.Any(address => address.Address == item.EmailAddress);

							// An address already in Bcc goes back to the job's to-do list for a
							// later batch instead of being added twice.
							if(doubleEntry)
							{
								job.AddToToDoList(item);
							}
							else
							{
								message.Bcc.Add(item.EmailAddress);
								successfulItems.Add(item);
							}
						}
					}
					catch (System.Exception mailMessageFails)
					{
						// An address the message rejects is recorded as an error and counted done
						// with errors; it is not retried.
						var emailError = new EmailError(job.Id.ToString(), mailMessageFails, "Email");
                        emailError.AddressList.Add(item.EmailAddress);

						job.AddError(emailError);
						job.IncreaseDoneWithErrorListCount(1);

						Logger.LogException(mailMessageFails);
					}
				}

				int count = message.To.Count + message.Bcc.Count + message.CC.Count;

				// If every address was rejected there is nothing to send, and the job is told
				// nothing more.
				if(count == 0)
				{
					return;
				}

                lock (syncSmtpServerObject)
				{
					// With SimulateEmailSending set, the send is skipped but the batch is still
					// reported as successful below.
					if (Constants.LogEmail)
					{
						Logger.LogInformation("Smtp Server " + Host + ": Sending Email " + message.Subject + " To " + message.To + message.Bcc + message.CC);
					}

					if (!Constants.SimulateEmailSending)
					{
						smtpClient.Send(message);
					}
				}

				job.AddSuccessfulItems(successfulItems);
				sleepTime = _initialSleepTime;
			}
			catch (SmtpFailedRecipientsException invalidRecipients)
			{
				var errorEmailItems = new List<IEmail>();
				for (int id = 0; id < invalidRecipients.InnerExceptions.Length; id++)
				{
					var emailError = new EmailError(job.Id.ToString(), invalidRecipients.InnerExceptions[id], "Email");
				    emailError.AddressList.Add(invalidRecipients.InnerExceptions[id].FailedRecipient);
					
					job.AddError(emailError);

					var emailItems = GetEmail(invalidRecipients.InnerExceptions[id].FailedRecipient, successfulItems);
					errorEmailItems.AddRange(emailItems);
				}

				job.AddToRetryList(errorEmailItems);

                foreach (var emailItem in successfulItems)
                {
                    if(!errorEmailItems.Contains(emailItem))
                    {
                        job.IncreaseDoneListCount(1);
                    }
                }

                Logger.LogException(invalidRecipients);

			}
			catch (SmtpException smtpException)
			{
				System.Threading.Interlocked.Increment(ref smtpExceptionsCount);

				exception = smtpException;
			}
			catch (System.Exception mailSendFails)
			{
				exception = mailSendFails;
			}

			// For SmtpException and other failures, every address that was added is logged in one
			// error and returned to the retry list.
			if (exception != null)
			{
				var emailError = new EmailError(job.Id.ToString(), "Exception in Smtp Server " + Host + ": ", exception, "Email");

                foreach (var emailItem in successfulItems)
			    {
                    emailError.AddressList.Add(emailItem.EmailAddress);
                }

				job.AddError(emailError);

				job.AddToRetryList(successfulItems);

				Logger.LogException(exception);
			}
		}

		/// <summary>
		/// Matches addresses by exact, case-sensitive string equality.
		/// </summary>
		private static IEnumerable<IEmail> GetEmail(string address, IEnumerable<IEmail> list)
		{
			return list.Where(email => email.EmailAddress == address).ToList();
		}

		/// <summary>
		/// Returns null when the queue is empty; otherwise it returns a snapshot taken under the
		/// lock.
		/// </summary>
		private EmailJob[] GetCopy()
		{
			EmailJob[] jobs = null;

            lock (syncJobListObject)
			{
				if (jobList.Count > 0)
				{
					jobs = new EmailJob[jobList.Count];
					jobList.CopyTo(jobs, 0);
				}
			}

			return jobs;
		}

		/// <summary>
		/// Carries over only the subject, body, HTML flag and first alternate view; the sender is
		/// this server's MailFrom. The view's content is copied into a new stream, so disposing the
		/// copy leaves the job's original view intact. The original stream is rewound before each
		/// copy.
		/// </summary>
		private MailMessage CreateMessage(MailMessage message)
		{
			if (message == null) return null;

			MailMessage mailMessage = new MailMessage();
			if (!string.IsNullOrEmpty(message.Subject))
			{
				mailMessage.Subject = message.Subject;
			}
			if (!string.IsNullOrEmpty(message.Body))
			{
				mailMessage.Body = message.Body;
			}
			mailMessage.IsBodyHtml = message.IsBodyHtml;
			try
			{
				if (!string.IsNullOrEmpty(MailFrom))
				{
					mailMessage.From = new MailAddress(MailFrom);
				}
			}
			catch (System.Exception e)
			{
				Logger.LogException(e);
			}

			if (message.AlternateViews.Count > 0)
			{
				var view = message.AlternateViews[0];
				var content = new MemoryStream();
				view.ContentStream.Position = 0;
				view.ContentStream.CopyTo(content);
				content.Position = 0;
				var altView = new AlternateView(content, view.ContentType) { TransferEncoding = view.TransferEncoding };
				mailMessage.AlternateViews.Add(altView);
			}

			return mailMessage;
		}

		/// <summary>
		/// Raised on the worker thread, so handlers run there.
		/// </summary>
		private void OnSmtpServerFinishedEvent(ItemChangedEventArgs<ISmtpServer> args)
		{
			if (SmtpServerFinishedEvent != null)
			{
				SmtpServerFinishedEvent(this, args);
			}
		}
	}
}
