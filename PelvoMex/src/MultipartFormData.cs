/*
 * Builds a multipart/form-data request body in memory. AddFormData stores file parts or plain
 * field parts in one dictionary keyed by part name. ToBytes then makes a new boundary, writes each
 * stored part in the dictionary's enumeration order, and closes with the final delimiter. Boundary
 * stays null until ToBytes runs and changes on every call. It must therefore be read after the
 * ToBytes call whose bytes it goes with.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

#endregion

namespace PelvoMex {
    public class MultipartFormData {
        public string Boundary { get; private set; }

        /// <summary>
        /// Logging tag taken from the runtime type's full name.
        /// </summary>
        private string TAG => this.GetType().FullName;

        public void AddFormData(string key, byte[] fileContent, string fileName, string contentType) {
            // Dictionary.Add throws ArgumentException for a key that is already present, so each
            // part name can be added only once, for files and fields alike.
            this.mPostParameters.Add(key, new FileParameter(fileContent, fileName, contentType));
        }

        public void AddFormData(string key, string data, string contentType) {
            this.mPostParameters.Add(key, new FieldParameter(data, contentType));
        }

        public byte[] ToBytes() {
            // Format N gives 32 hex digits with no hyphens, so the boundary is ten dashes plus 32
            // hex characters, 42 in all, and new on each call.
            this.Boundary = string.Format("----------{0:N}", Guid.NewGuid());

            using (MemoryStream memoryStream = new MemoryStream()) {
                Encoding encoder = Encoding.UTF8;

                foreach (KeyValuePair<string, object> postParameter in this.mPostParameters) {
                    if (postParameter.Value is FileParameter) {
                        FileParameter fileToUpload = (FileParameter) postParameter.Value;

                        // Add just the first part of this param, since we will write the file data directly to the Stream
                        string header = string.Format(
                            "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
                            this.Boundary,
                            postParameter.Key,
                            fileToUpload.FileName,
                            fileToUpload.ContentType);

                        // GetByteCount equals the length of the array GetBytes returns, so the
                        // whole encoded header is written.
                        memoryStream.Write(encoder.GetBytes(header), 0, encoder.GetByteCount(header));

                        // Write the file data directly to the Stream, rather than serializing it to a string.
                        memoryStream.Write(fileToUpload.FileContent, 0, fileToUpload.FileContent.Length);
                    }
                    else if (postParameter.Value is FieldParameter) {
                        FieldParameter stringParameter = (FieldParameter) postParameter.Value;
                        string postData = string.Format(
                            "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                            this.Boundary,
                            postParameter.Key,
                            stringParameter.Value
                        );
                        memoryStream.Write(encoder.GetBytes(postData), 0, encoder.GetByteCount(postData));
                    }

                    // CRLF after each part's content, so the next delimiter, or the footer, starts
                    // on its own line.
                    memoryStream.Write(encoder.GetBytes("\r\n"), 0, encoder.GetByteCount("\r\n"));
                }

                // The closing delimiter is the boundary with a trailing "--".
                string footer = "--" + this.Boundary + "--\r\n";
                memoryStream.Write(encoder.GetBytes(footer), 0, encoder.GetByteCount(footer));

                byte[] formData = memoryStream.ToArray();
                // The whole body, including raw file bytes, is decoded as UTF-8 for the log only;
                // bytes that are not valid UTF-8 become replacement characters in the message, and
                // the returned array is not affected.
                string logMessage = encoder.GetString(formData);
                Moto.Log.Info(this.TAG, "MultiformData:\n\r" + logMessage);

                return formData;
            }
        }

        /// <summary>
        /// The values are FileParameter or FieldParameter objects, which is why ToBytes tests the
        /// type of each entry.
        /// </summary>
        private Dictionary<string, object> mPostParameters = new Dictionary<string, object>();
    }

    internal class FieldParameter {
        public FieldParameter(string value, string contentType) {
            this.Value = value;
            this.ContentType = contentType;
        }

        public string Value { get; private set; }
        public string ContentType { get; private set; }
    }

    internal class FileParameter {
        public FileParameter(byte[] fileContent, string fileName, string contentType) {
            this.FileContent = fileContent;
            this.FileName = fileName;
            this.ContentType = contentType;
        }

        public byte[] FileContent { get; private set; }
        public string FileName { get; private set; }
        public string ContentType { get; private set; }
    }
}
