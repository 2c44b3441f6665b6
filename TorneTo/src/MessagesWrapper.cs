/*
 * Forwards named message-channel calls to the inherited Invoke against a static target.
 * CreateChannel passes the caller's Func<string, string> handler along as given, and IsChannelOpen
 * and SendMessage cast the returned object to bool and string.
 */
namespace TorneTo
{
    using System;
    using IMoto;

    public class MessagesWrapper : Wrapper, IMessages
    {
        private string TAG => this.GetType().FullName;

        public MessagesWrapper()
        {
            this.DefaultAssemblyName = "motoutil";
            this.WrappedTypeName = "Messages";
            this.IsStatic = true;
        }

        public void CreateChannel(string channelName, Func<string, string> handler)
        {
            this.Invoke("CreateChannel", channelName, handler);
        }

        public bool IsChannelOpen(string channelName)
        {
            return (bool)this.Invoke("IsChannelOpen", channelName);
        }

        public string SendMessage(string channelName, string message)
        {
            return (string)this.Invoke("SendMessage", channelName, message);
        }
    }
}
