/*
 * Models a message exchanged with a server as a flat JSON object of string keys and string values,
 * with header fields (function group, opcode, statuses, message) kept apart from free parameters
 * and text attachments. To send, callers add parameters and call GetRequest, which serializes
 * through GetSoapRequestJson into UTF-8 bytes unless RequestBytes was set beforehand. To receive,
 * ParseResponse decodes UTF-8 and ParseSoapJsonResponse moves the known header keys into
 * properties and copies the remaining keys in as parameters. ParseAttachments separately splits a
 * body on the EOF marker. Both directions log the message text with selected values masked.
 */
using Moto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelvoMex
{
    public class SRPMessageRest
    {
        /// <summary>
        /// Free parameters, first value per name wins, and values are never null because
        /// AddParameter stores null as an empty string.
        /// </summary>
        Dictionary<String, String> mParameters;
        const String FUNCTION_GROUP = "fungrp";
        const String OP_CODE = "opcode";
        const String OPERATION_STATUS = "operationstatus";
        const String STATUS = "status";
        const String MESSAGE = "message";
        /// <summary>
        /// Marker that separates attachments in the body given to ParseAttachments.
        /// </summary>
        public const String EOF = "END-EOF";

        public String FunctionGroup { get; private set; }
        public String Opcode { get; private set; }
        public String OperationStatus { get; private set; }
        public String Status { get; private set; }
        public String Message { get; private set; }
        public List<String> Attachments { get; private set; }

        /// <summary>
        /// When non-null, GetRequest returns these bytes as they are and skips serialization.
        /// </summary>
        public byte[] RequestBytes { get; set; }

        public SRPMessageRest()
        {
            FunctionGroup = String.Empty;
            Opcode = String.Empty;

            OperationStatus = String.Empty;
            Message = String.Empty;
            mParameters = new Dictionary<string, string>();

            Attachments = new List<String> ();

            RequestBytes = null;
        }

        /// <summary>
        /// Used by ParseSoapJsonResponse to build a response with header values already pulled out.
        /// </summary>
        public SRPMessageRest(String functionGroup, String opcode)
        {
            FunctionGroup = functionGroup;
            Opcode = opcode;

            OperationStatus = String.Empty;
            Message = String.Empty;
            mParameters = new Dictionary<string, string>();

            Attachments = new List<String>();

            RequestBytes = null;
        }

        public String GetValue(String name)
        {
            String result = String.Empty;

            if (!String.IsNullOrEmpty(name))
            {
                // On a missing key TryGetValue sets result to null, so the check below turns a
                // miss back into an empty string, as for a null or empty name.
                mParameters.TryGetValue(name, out result);
                if (result == null)
                {
                    result = String.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the pair is stored, e.g. adding "id"="1" then "id"="2" keeps "1"
        /// and the second call returns false.
        /// </summary>
        public Boolean AddParameter(String name, String value)
        {
            var result = false;

            if (!String.IsNullOrEmpty(name))
            {
                if (value == null)
                {
                    value = String.Empty;
                }
                if (!mParameters.ContainsKey(name)) // do not add duplicated values
                {
                    mParameters.Add(name, value);
                    result = true;
                }
            }

            return result;
        }

        public void AddAttachment(String attachment)
        {
            Attachments.Add(attachment);
        }

        /// <summary>
        /// Serialization happens on every call while RequestBytes is null, so the request is logged
        /// each time.
        /// </summary>
        public byte[] GetRequest()
        {
            if (this.RequestBytes == null)
            {
                return System.Text.Encoding.UTF8.GetBytes(this.GetSoapRequestJson());
            }
            else
            {
                return this.RequestBytes;
            }   
        }

        /// <summary>
        /// Appends to any existing attachments, e.g. "aEND-EOFbbEND-EOF" splits into "a", "bb" and
        /// "", and only "bb" is kept because pieces of length 0 or 1 are dropped.
        /// </summary>
        public void ParseAttachments(Byte[] bytes)
        {
            var responseString = System.Text.Encoding.UTF8.GetString(bytes);
            var switchAttachments = responseString.Split(new string[] { EOF }, StringSplitOptions.None);
            foreach (var att in switchAttachments)
            {
                if (att.Length > 1) // for some reason last element to be parsed is empty
                {
                    this.Attachments.Add(att);
                }
            }
        }

        public static SRPMessageRest ParseResponse(Byte[] bytes)
        {
            return SRPMessageRest.ParseSoapJsonResponse(System.Text.Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// Header keys go in first and parameters are copied after them with the indexer, so a
        /// parameter named fungrp or opcode replaces the header value; opcode is sent only when
        /// FunctionGroup is non-empty.
        /// </summary>
        public string GetSoapRequestJson()
        {
            string password = null;

            var requestFields = new Dictionary<String, String>();
            if (!String.IsNullOrEmpty(this.FunctionGroup))
            {
                requestFields[FUNCTION_GROUP] = this.FunctionGroup;
                requestFields[OP_CODE] = this.Opcode;
            }

            foreach (var par in this.mParameters)
            {
                requestFields[par.Key] = par.Value;

                if(par.Key == "password")
                {
                    password = par.Value; // save a copy
                }
            }

            var result = String.Empty;
            // With no fields at all the result stays empty and nothing is logged.
            if (requestFields.Count > 0)
            {
                result = Serialize.DumpString(requestFields);

                var log = result;
                if (!String.IsNullOrEmpty(password))
                {
                    // Replace masks every occurrence of the password text in the logged string,
                    // not only the password value itself.
                    log = log.Replace(password, "********");
                }

                Log.Debug(TAG, $"SOAP Request message: {log}");
            }

            return result;
        }

        /// <summary>
        /// Returns null when deserialization or any later step throws, after logging the error.
        /// </summary>
        public static SRPMessageRest ParseSoapJsonResponse(String response)
        {
            SRPMessageRest result = null;

            try
            {
                var tmpParameters = Serialize.LoadString<Dictionary<String, String>>(response);
                // Full copy kept only for the log line, so masked values below never reach the
                // returned message.
                var cpyParameters = new Dictionary<String, String>(tmpParameters);

                var fucntionGroup = String.Empty;
                var opcode = String.Empty;

                if (tmpParameters.ContainsKey(FUNCTION_GROUP))
                {
                    fucntionGroup = tmpParameters[FUNCTION_GROUP];
                    // Removing each header key keeps it out of the free parameters added in the
                    // loop below.
                    tmpParameters.Remove(FUNCTION_GROUP);
                }
                if (tmpParameters.ContainsKey(OP_CODE))
                {
                    opcode = tmpParameters[OP_CODE];
                    tmpParameters.Remove(OP_CODE);
                }

                result = new SRPMessageRest(fucntionGroup, opcode);

                if (tmpParameters.ContainsKey(OPERATION_STATUS))
                {
                    result.OperationStatus = tmpParameters[OPERATION_STATUS];
                    tmpParameters.Remove(OPERATION_STATUS);
                }
                if (tmpParameters.ContainsKey(STATUS))
                {
                    result.Status = tmpParameters[STATUS];
                    tmpParameters.Remove(STATUS);
                }
                if (tmpParameters.ContainsKey(MESSAGE))
                {
                    result.Message = tmpParameters[MESSAGE];
                    tmpParameters.Remove(MESSAGE);
                }

                foreach (var key in tmpParameters.Keys)
                {
                    // The new instance has no parameters yet and keys are unique, so each
                    // remaining pair is stored.
                    result.AddParameter(key, tmpParameters[key]);

                    // filter sensitive data before log the messages
                    if (key == "accesskeyid" || key == "secretkeyid" || key == "bucketname" || key == "region" || key == "signedurl")
                    {
                        cpyParameters[key] = "*";
                    }
                }

                var log = Serialize.DumpString(cpyParameters);
                Log.Debug(TAG, $"SOAP response message: {log}");
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"Fail to parse SOAP response message from server, error: {ex.Message}");
            }

            return result;
        }

        private static string TAG
        {
            get
            {
                return typeof(SRPMessageRest).FullName;
            }
        }
    }
}
