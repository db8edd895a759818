/*
 * Parses a raw text request into its method, URI, version, a command taken from the path, query
 * parameters and headers. Parse splits the text on Environment.NewLine, dropping empty lines,
 * reads the first line as "method uri version" and every later line as a "name: value" header.
 */
#pragma warning disable
using System;

namespace Vellanex.Dallarel {
    public class RequestInfo {
        public string Method;
        public string Version;
        public string Uri;

        public string Command;
        public ParameterCollection Headers = new ParameterCollection();
        public ParameterCollection Parameters = new ParameterCollection();

        public static RequestInfo Parse(string request) {
            RequestInfo requestInfo = null;

            try {
                requestInfo = new RequestInfo();

                string[] lines = request.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                if (lines.Length < 1)
                    return null;

                // For "GET /status?id=5 HTTP/1.1", index is 3 and lastIndex 16, giving Method
                // "GET", Uri "/status?id=5" and Version "HTTP/1.1"; a line with no space makes
                // Substring throw.
                int index = lines[0].IndexOf(" ");

                int lastIndex = lines[0].LastIndexOf(" ");

                requestInfo.Method = lines[0].Substring(0, index).Trim();

                requestInfo.Version = lines[0].Substring(lastIndex).Trim();

                requestInfo.Uri = lines[0].Substring(index, lastIndex - index).Trim();

                string command = "";

                // Split always yields at least one piece, and any text after a second '?' is not
                // read.
                string[] uriParams = requestInfo.Uri.Split('?');

                if (uriParams.Length > 0) {
                    command = uriParams[0].Trim();

                    // Only one leading slash is removed, so "/status" becomes the command
                    // "status".
                    if (command.StartsWith("/"))
                        command = command.Remove(0, 1);

                    requestInfo.Command = command;

                    if (uriParams.Length > 1) {
                        string[] parameters = uriParams[1].Split('&');

                        foreach (string param in parameters) {
                            // The value is all after the first '=': "a=b=c" gives value "b=c".
                            string[] parts = param.Split(new char[] { '=' }, 2);

                            // A parameter with no '=' is stored with an empty value.
                            if (parts.Length > 1)
                                requestInfo.Parameters.Add(parts[0].Trim(), parts[1].Trim());

                            else
                                requestInfo.Parameters.Add(parts[0].Trim(), "");
                        }
                    }
                }

                int i;

                for (i = 1; i < lines.Length; i++) {
                    // The value is all after the first colon, so "Host: x:80" gives "x:80".
                    string[] parts = lines[i].Split(new char[] { ':' }, 2);

                    if (parts.Length > 1)
                        requestInfo.Headers.Add(parts[0].Trim(), parts[1].Trim());

                    else
                        requestInfo.Headers.Add(parts[0].Trim(), "");
                }
            }
            catch { return requestInfo; }

            return requestInfo;
        }
    }
}
