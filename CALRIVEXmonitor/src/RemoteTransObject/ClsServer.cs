using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using CALRIVEX.Lib.RemoteTransObject;

namespace CALRIVEX.monitor.RemoteTransObject
{
    /// <summary>
    /// Receiving end of the .NET Remoting link between the controlling process and a monitor
    /// window: published as ObjectUri on an IPC channel of this machine; a ClsClient of the other
    /// process calls ReceiveMessage, which raises SendReceiveMessage here.
    /// </summary>
    public class ClsServer : MarshalByRefObject
    {
        public const string ObjectUri = "ClsServer";

        public event CallEventHandler SendReceiveMessage;

        /// <summary>Opens the IPC channel channelName and publishes this object on it.</summary>
        public void create_server_channel(string channelName)
        {
            BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
            // EventObj carries DataTables and lists.
            provider.TypeFilterLevel = TypeFilterLevel.Full;
            IDictionary props = new Hashtable();
            props["name"] = channelName;
            props["portName"] = channelName;
            ChannelServices.RegisterChannel(new IpcServerChannel(props, provider), false);
            RemotingServices.Marshal(this, ObjectUri);
        }

        /// <summary>Called by the other process.</summary>
        public void ReceiveMessage(EventObj eventObj)
        {
            CallEventHandler handler = SendReceiveMessage;
            if (handler != null) handler(eventObj);
        }

        /// <summary>The object lives as long as the process.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
