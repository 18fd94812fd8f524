/*
 * Keeps a TCP connection to one of several candidate ASE server endpoints and hands its stream to
 * a MessageProcessor that the incoming and outgoing message clients share. Initialize must run
 * first, because it creates that processor, and the TimeOut and NetworkStream setters use it.
 * Connect tries the endpoint list until one connection succeeds, then publishes the stream through
 * NetworkStream and raises ConnectedToClient. Disconnect closes the stream and then the socket.
 * Failures are reported through ErrorMessage and its change event.
 */
using Cylerio.ASE.CommunicationLibrary.Incoming;
using Cylerio.ASE.CommunicationLibrary.Outgoing;
using Cylerio.CommonLibrary.EventArgsCollection;
using Cylerio.CommonLibrary.Logging;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommunicationLibrary.Clients {
	[ComVisible(false)]
	public class BaseInterfaceClient {

		#region Private Members
		private IPEndPoint[] _ipEndPoints;
		protected TcpClient _tcpClient;
		protected MessageProcessor _messageProcessor;
		protected NetworkStream networkStream;
		private BaseIncomingMessagesClient _baseIncomingMessagesClient;
		private BaseOutgoingMessagesClient _baseOutgoingMessagesClient;
		#endregion

		#region Public-Members
		public event EventHandler<ItemEventArgs<bool>> ConnectedToClient;

		private string _errorMessage;
		public event EventHandler<ItemEventArgs<string>> ErrorMessageChanged;

		private void OnErrorMessageChanged(ItemEventArgs<string> args) {
			if (ErrorMessageChanged != null) ErrorMessageChanged(this, args);
		}

		/// <summary>
		/// Write-only; it throws NullReferenceException if Initialize has not yet created the
		/// processor.
		/// </summary>
		public int TimeOut { set { _messageProcessor.TimeOut = value; } }
		public string ErrorMessage { get { return _errorMessage; }
			set {
				// The event fires only on a real change, so a successful Connect after a failure
				// fires it once, with null.
				if (_errorMessage != value) {
					_errorMessage = value;
					OnErrorMessageChanged(new ItemEventArgs<string>(_errorMessage));
				}
			}
		}

		public BaseIncomingMessagesClient BaseIncomingMessagesClient {
			get { return _baseIncomingMessagesClient; }
		}

		public BaseOutgoingMessagesClient BaseOutgoingMessagesClient {
			get { return _baseOutgoingMessagesClient; }
		}

		public NetworkStream NetworkStream {
			get { return networkStream; }
			set {
				// Closes the previous stream before replacing it and passes the new value on, so
				// the processor reads the same stream this client holds.
				if(networkStream!=value)
				{
					if (networkStream != null) {
						networkStream.Close();
						networkStream.Dispose();
					}
					networkStream = value;
					_messageProcessor.NetworkStream = value;
				}
				
			}
		}

		public IPEndPoint[] IPEndPoints {
			get {
				lock (this) {
					return _ipEndPoints;
				}
			}
			set {
				lock (this) {
					_ipEndPoints = value;
				}
			}
		}

		public bool IsConnected {
			get {
				return (_tcpClient != null && _tcpClient.Connected && networkStream != null);
			}
			set {
				// Only false has an effect; assigning true does not connect.
				if (!value) Disconnect();
			}
		}
		#endregion

		#region Public Methods
		public void Initialize(IPEndPoint[] ipEndPoints, bool internalUse, string serverId, int timeOut, bool onlyOutgoingMessages) {
			_ipEndPoints = ipEndPoints;
			_messageProcessor = new MessageProcessor(internalUse, timeOut);
			// When onlyOutgoingMessages is true, BaseIncomingMessagesClient stays null.
			if (!onlyOutgoingMessages) { 
			_baseIncomingMessagesClient = new BaseIncomingMessagesClient(_messageProcessor,serverId);
			}
			_baseOutgoingMessagesClient = new BaseOutgoingMessagesClient(_messageProcessor,serverId);

		}

		public virtual void Dispose() {
			if (_baseIncomingMessagesClient != null) _baseIncomingMessagesClient.Dispose();
			if (_messageProcessor != null) _messageProcessor.Dispose();
			Disconnect();
		}

		public bool Connect() {
			if (_ipEndPoints != null && _ipEndPoints.Length > 0) {
				// Endpoints are tried in array order and null entries are skipped; e.g. with
				// [null, A, B] and A refusing, the client connects to B and returns at that first
				// success.
				foreach (IPEndPoint ipEndPoint in _ipEndPoints.Where(ipEndPoint => ipEndPoint != null)) {
					try {
						// Releases any earlier or half-opened client before each attempt.
						Disconnect();
						_tcpClient = new TcpClient();
						_tcpClient.Connect(ipEndPoint);
						if (_tcpClient.Connected) {
							Logger.LogInformation("Connection With ASE Server " + ipEndPoint);
							NetworkStream = _tcpClient.GetStream();
							ErrorMessage = null;
							OnConnectedToClient(new ItemEventArgs<bool>(true));
							return true;
						}
					} catch (Exception ex) {
						// The loop then moves on to the next endpoint; if every attempt fails,
						// ErrorMessage keeps the last failure's text.
						ErrorMessage = ex.Message;
						Logger.LogException(ex, false);
					}
				}
			}
			return false;
		}

		public void Disconnect() {
			try {
				if (networkStream != null) {
					Logger.LogInformation("Connection With ASE Server " + _tcpClient.Client.RemoteEndPoint + " Closed");
					// Subscribers can get false twice in one call: here, and again after the
					// socket is closed.
					OnConnectedToClient(new ItemEventArgs<bool>(false));
					networkStream.Close();
					NetworkStream = null;
				}
				if (_tcpClient != null) {
					_tcpClient.Close();
					_tcpClient = null;
				}
				OnConnectedToClient(new ItemEventArgs<bool>(false));
			} catch (Exception ex) {
				Logger.LogException(ex);
			}
		}
		#endregion

		#region Events

		private void OnConnectedToClient(ItemEventArgs<bool> args) {
			if (ConnectedToClient != null) ConnectedToClient(this, args);
		}
		#endregion
	}
}
