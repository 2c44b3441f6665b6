// Stand-in for the on-phone test app's command socket, reached over the phone's network interface:
// a TCP server on 127.0.0.1 taking one command a line ("START activity", "STOP activity",
// "STOP_ALL [data]", "TELL activity command [arguments]") and answering each with "NAME=value"
// lines ended by an empty line. START/STOP keep the running activities in the phone state; a TELL
// to a running activity is answered from the state entry "app:activity:command", whose
// "NAME=value;NAME=value" text may name other state entries as ${key}.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Phone
{
    public class TestAppServer : Listener
    {
        private readonly string stateFile;

        public TestAppServer(string stateFile, int port) : base(port, "test app")
        {
            this.stateFile = stateFile;
        }

        protected override void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string request = line.Trim();
                        if (request.Length == 0)
                        {
                            continue;
                        }
                        string reply = PhoneState.Update(this.stateFile, state => Handle(state, request));
                        writer.Write(reply + "\n\n");
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static string Handle(PhoneState state, string request)
        {
            string[] words = request.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words[0].ToUpperInvariant();
            string activity = words.Length > 1 ? words[1] : string.Empty;
            string[] running = (state["app:running"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "START":
                    if (activity.Length == 0)
                    {
                        return "RESULT=FAIL\nRESULT_DATA=no activity";
                    }
                    state["app:running"] = string.Join(",", running.Where(a => a != activity).Concat(new[] { activity }));
                    return "RESULT=PASS";
                case "STOP":
                    state["app:running"] = string.Join(",", running.Where(a => a != activity));
                    return "RESULT=PASS";
                case "STOP_ALL":
                    state["app:running"] = null;
                    return "RESULT=PASS";
                case "TELL":
                    if (!running.Contains(activity))
                    {
                        return "RESULT=FAIL\nRESULT_DATA=activity " + activity + " is not running";
                    }
                    string command = words.Length > 2 ? words[2].Split(' ')[0] : string.Empty;
                    string answer = state["app:" + activity + ":" + command];
                    if (answer == null)
                    {
                        return "RESULT=FAIL\nRESULT_DATA=unsupported command " + command;
                    }
                    return string.Join("\n", state.Expand(answer).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                default:
                    return "RESULT=FAIL\nRESULT_DATA=unknown request " + verb;
            }
        }
    }
}
