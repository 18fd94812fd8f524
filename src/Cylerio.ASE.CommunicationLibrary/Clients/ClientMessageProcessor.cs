/*
 * A MessageProcessor that opens its own TCP connection instead of being handed one. Connect tries
 * the configured endpoints in order. On the first success it assigns the socket's stream both to
 * the inherited NetworkStream member and to the local networkStream field, which IsConnected and
 * Disconnect read; Disconnect clears both. Connection failures are only logged, with no error
 * message kept.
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
	public class ClientMessageProcessor : MessageProcessor {

		#region Private Members
		private IPEndPoint[] _ipEndPoints;
		protected TcpClient _tcpClient;
		protected NetworkStream networkStream;
		#endregion

		#region Public-Members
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
				if (!value) Disconnect();
			}
		}

		public event EventHandler<ItemEventArgs<bool>> ConnectedToClient;
		#endregion

		#region Constructors

		/// <summary>
		/// Each constructor passes its arguments straight to the MessageProcessor base.
		/// </summary>
		public ClientMessageProcessor(bool internalUse) : base(internalUse) { }
		public ClientMessageProcessor(bool internalUse, int timeOutAnswer) : base(internalUse, timeOutAnswer) { }
		public ClientMessageProcessor(bool internalUse, int timeOutAnswer, bool startProcessing) : base(internalUse, timeOutAnswer, startProcessing) { }

		#endregion

		#region Public Methods

		/// <summary>
		/// Only the endpoint list is stored; the other parameters are not used.
		/// </summary>
		public void Initialize(IPEndPoint[] ipEndPoints, bool internalUse, string serverId, int timeOut, bool onlyOutgoingMessages) {
			_ipEndPoints = ipEndPoints;
		}

		public override void Dispose() {
			Disconnect();
		}

		public bool Connect() {
			if (_ipEndPoints != null && _ipEndPoints.Length > 0) {
				// Null endpoints are skipped, and the first one that connects ends the loop; after
				// an exception the next endpoint is tried.
				foreach (IPEndPoint ipEndPoint in _ipEndPoints.Where(ipEndPoint => ipEndPoint != null)) {
					try {
						Disconnect();
						_tcpClient = new TcpClient();
						_tcpClient.Connect(ipEndPoint);
						if (_tcpClient.Connected) {
							Logger.LogInformation("Connection With ASE Server " + ipEndPoint);
							// The inherited member and the local field are separate, and
							// IsConnected and Disconnect check only the field, so both must be
							// set.
							NetworkStream = networkStream = _tcpClient.GetStream();
							OnConnectedToClient(new ItemEventArgs<bool>(true));
							return true;
						}
					} catch (Exception ex) {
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
					OnConnectedToClient(new ItemEventArgs<bool>(false));
					networkStream.Close();
					// Clears both copies, so IsConnected becomes false.
					NetworkStream = networkStream = null;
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
