using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.WriteLog;

namespace CALRIVEX.monitor.RemoteTransObject
{
    /// <summary>
    /// Sending end of the .NET Remoting link: passes EventObj messages to the ClsServer that the
    /// controlling process publishes on the IPC channel ServerChannelName of this machine.
    /// </summary>
    public class ClsClient
    {
        /// <summary>IPC channel of the controlling process.</summary>
        public string ServerChannelName = "CALRIVEXcontrol";

        public int MonitorWindowNumber;

        private const string CLIENT_CHANNEL = "ipc client";

        private ClsServer server;

        public void make_client_channel()
        {
            if (ChannelServices.GetChannel(CLIENT_CHANNEL) == null)
            {
                // Named explicitly: Mono gives every IPC channel of the process one default name.
                IDictionary props = new Hashtable();
                props["name"] = CLIENT_CHANNEL;
                ChannelServices.RegisterChannel(new IpcClientChannel(props, null), false);
            }
            server = (ClsServer)Activator.GetObject(typeof(ClsServer), "ipc://" + ServerChannelName + "/" + ClsServer.ObjectUri);
        }

        /// <summary>Sends the message; false when the controlling process cannot be reached.</summary>
        public bool sendmessage(EventObj eventObj)
        {
            try
            {
                server.ReceiveMessage(eventObj);
                return true;
            }
            catch (Exception ex)
            {
                new ClsOutputLog(MonitorWindowNumber).OutputLog("[ClsClient]sendmessage " + ex.Message, LogLevel.ERROR);
                return false;
            }
        }
    }
}
