// Stand-in for Unity's UnityEngine.WWW and UnityEngine.WWWForm: there is no network here. A request
// is answered by the first handler the host registered that claims it (WWW.RegisterHandler), a
// file:// request reads the local file, and any other request ends with an error as it would on a
// device without a connection. The answer is ready at once, so keepWaiting is false when yielded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>What a handler is given: the url, GET or POST, the body and the headers.</summary>
        public sealed class Request
        {
            public string url;
            public string method;
            public byte[] body;
            public Dictionary<string, string> headers;
            private Dictionary<string, string> form;

            public string bodyText
            {
                get { return body == null ? string.Empty : Encoding.UTF8.GetString(body); }
            }

            /// <summary>The url's path without host and query, e.g. "/user/login".</summary>
            public string path
            {
                get
                {
                    Uri uri;
                    return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.AbsolutePath : url;
                }
            }

            /// <summary>The body read as form fields (application/x-www-form-urlencoded).</summary>
            public Dictionary<string, string> Form
            {
                get
                {
                    if (form == null)
                    {
                        form = new Dictionary<string, string>();
                        foreach (string pair in bodyText.Split('&'))
                        {
                            if (pair.Length == 0)
                            {
                                continue;
                            }
                            int eq = pair.IndexOf('=');
                            string key = UnEscapeURL(eq < 0 ? pair : pair.Substring(0, eq));
                            form[key] = eq < 0 ? string.Empty : UnEscapeURL(pair.Substring(eq + 1));
                        }
                    }
                    return form;
                }
            }
        }

        /// <summary>A handler's answer: a body (text or bytes) or an error message.</summary>
        public sealed class Response
        {
            public byte[] bytes;
            public string error;

            public static Response Text(string text)
            {
                return new Response { bytes = Encoding.UTF8.GetBytes(text ?? string.Empty) };
            }

            public static Response Error(string error)
            {
                return new Response { error = error };
            }
        }

        private static readonly List<Func<Request, Response>> handlers = new List<Func<Request, Response>>();

        /// <summary>Adds a handler; it returns null for a request that is not its own.</summary>
        public static void RegisterHandler(Func<Request, Response> handler)
        {
            if (handler != null && !handlers.Contains(handler))
            {
                handlers.Add(handler);
            }
        }

        public static void UnregisterHandler(Func<Request, Response> handler)
        {
            handlers.Remove(handler);
        }

        public static void ClearHandlers()
        {
            handlers.Clear();
        }

        private readonly string requestUrl;
        private byte[] responseBytes;
        private string responseError;
        private int sentFrame;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            requestUrl = url;
            Request request = new Request
            {
                url = url,
                method = postData == null ? "GET" : "POST",
                body = postData,
                headers = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>()
            };
            Send(request);
        }

        private void Send(Request request)
        {
            sentFrame = Time.frameCount;
            if (string.IsNullOrEmpty(request.url))
            {
                responseError = "URL is empty";
                return;
            }
            if (request.url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string file = request.url.Substring("file://".Length);
                if (File.Exists(file))
                {
                    responseBytes = File.ReadAllBytes(file);
                }
                else
                {
                    responseError = "Couldn't open file " + file;
                }
                return;
            }
            foreach (Func<Request, Response> handler in handlers.ToArray())
            {
                Response response = handler(request);
                if (response != null)
                {
                    responseBytes = response.error == null ? (response.bytes ?? new byte[0]) : null;
                    responseError = response.error;
                    return;
                }
            }
            Uri uri;
            string host = Uri.TryCreate(request.url, UriKind.Absolute, out uri) ? uri.Host : request.url;
            responseError = "Could not resolve host: " + host;
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        /// <summary>
        /// The answer is known at once, but as a network answer it arrives in a later frame.
        /// </summary>
        public bool isDone
        {
            get { return Time.frameCount > sentFrame; }
        }

        public string url
        {
            get { return requestUrl; }
        }

        public string error
        {
            get { return responseError; }
        }

        public byte[] bytes
        {
            get { return responseBytes ?? new byte[0]; }
        }

        public string text
        {
            get { return responseBytes == null ? string.Empty : Encoding.UTF8.GetString(responseBytes); }
        }

        /// <summary>
        /// A texture of the size the downloaded PNG or JPEG declares; data that is no image gives
        /// the engine's 8x8 placeholder size.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                Texture2D image = new Texture2D(2, 2);
                return image.LoadImage(bytes) ? image : new Texture2D(8, 8);
            }
        }

        public void Dispose()
        {
            responseBytes = null;
        }

        /// <summary>Escapes a string for a url or form body; spaces become '+'.</summary>
        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public static string UnEscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            return Uri.UnescapeDataString(s.Replace("+", " "));
        }
    }

    public class WWWForm
    {
        private readonly StringBuilder body = new StringBuilder();
        private readonly Dictionary<string, string> formHeaders = new Dictionary<string, string>
        {
            { "Content-Type", "application/x-www-form-urlencoded" }
        };

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0)
            {
                body.Append('&');
            }
            body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? string.Empty));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(body.ToString()); }
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string>(formHeaders); }
        }
    }
}
