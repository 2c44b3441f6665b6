/*
 * Carries an event name, a result text and a numeric value as event arguments for status, download
 * progress and notification messages. The constants give the event names and a progress prefix.
 */
using System;
using IMoto;
using System.Net.NetworkInformation;
using System.IO.Compression;
using System.Windows.Forms;
using System.Net.Configuration;

namespace PelvoMex
{
    public class PostMessage : EventArgs
    {
        public const string UPDATES_STATUS = "Update Status";
        public const string DISPLAY_PROGRESS = "Download Progress: ";
        public const string NOTIFICATION = "Notification";

        public string EvenName { get; private set; }
        public string Result { get; private set; }
        public long Value { get; private set; }

        /// <summary>
        /// Messages with no number get a value of 0.
        /// </summary>
        public PostMessage(string eventName, string result) : this(eventName, result, 0)
        {
        }

        public PostMessage(string eventName, string result, long value)
        {
            this.EvenName = eventName;
            this.Result = result;
            this.Value = value;
        }
    }
}
