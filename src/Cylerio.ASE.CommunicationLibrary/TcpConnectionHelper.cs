/*
 * Checks whether a TCP connection to an endpoint can be opened, by connecting a temporary
 * TcpClient and closing it right away. The bool overload returns true only when the connect
 * succeeded, and puts a readable status text in result. The string overload calls it and wraps
 * that status in status tags.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.CommunicationLibrary
{
    [ComVisible(false)]
    public class TcpConnectionHelper
    {
        /// <summary>
        /// The status is null when ipEndPoint is null or an outer exception occurs, and
        /// concatenating null gives an empty status element.
        /// </summary>
        public static String TestConnection(IPEndPoint ipEndPoint)
        {
            string status;

            TestConnection(ipEndPoint, out status);

            return "<status>" + status + "</status>";
        }

        /// <summary>
        /// Connect errors are turned into result text instead of being thrown. A failed connect
        /// with no exception message is reported as a timeout, and result stays null when
        /// ipEndPoint is null.
        /// </summary>
        public static bool TestConnection(IPEndPoint ipEndPoint, out string result)
        {
            bool connected = false;
            result = null;
            try
            {
                TcpClient tempClient = new TcpClient();
                if (ipEndPoint != null)
                {
                    string message = null;
                    try
                    {
                        tempClient.Connect(ipEndPoint);
                    }
                    catch (Exception e)
                    {
                        message = e.Message;
                    }
                    if (tempClient.Connected)
                    {
                        Logger.LogInformation("Connection With ASE Server " + tempClient.Client.RemoteEndPoint);
                        result = "Connected to the service";
                        connected = true;
                        Logger.LogInformation("Connection With ASE Server " + tempClient.Client.RemoteEndPoint + " Closed");
                        tempClient.Close();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            result = "Could not connect to the service: " + ipEndPoint + ": Timeout occurred";
                        }
                        else
                        {
                            result = "Could not connect to the service: " + ipEndPoint + ": " + message;
                        }
                    }
                }
                // Runs on every path that gets this far, including the null-endpoint path, so the
                // client is always released there.
                tempClient.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return connected;
        }
    }
}
