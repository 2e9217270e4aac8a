/*
 * Sends batches of request objects to a list of endpoints as one JSON body and writes each decoded
 * reply back onto the matching request. Send builds a continuation that does the actual send. It
 * serialises the batch into {"r": [...]}, adds headers from PopulateRequestHeaders and posts it to
 * "/api" through SelnoRelWWWSpool. The optional pre-send hook receives the batch and that
 * continuation and decides when, or whether, it runs. The reply goes to HandleResponses or
 * HandleHTTPError, which set fuzznetResponse or fuzznetError on each request, and then to the
 * optional response hook or straight to HandleCallbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvneDor.MiniJSON;

namespace EvneDor
{
    public class BasicSelnoRelter
    {
        /// <summary>
        /// Both hooks get the batch plus a continuation; nothing further happens for the batch
        /// until the hook calls that continuation, and it may pass a different array than the one
        /// it received.
        /// </summary>
        public delegate void AllRequestResponsesDelegate(FuzzNetRequest[] request, HandleCallbacksDelegate continueProcessingCallback);
        public delegate void AllRequestsPreSendDelegate(FuzzNetRequest[] request, HandleCallbacksDelegate continueProcessingCallback);

        /// <summary>
        /// Signature for httpErrorCallback, which HandleHTTPError calls with the failed WWW in
        /// place of logging the error.
        /// </summary>
        public delegate void HttpErrorCallbackDelegate(UnityEngine.WWW www);

        /// <summary>
        /// Continuation type handed to the hooks; Send's closure and HandleCallbacks both fit it.
        /// </summary>
        public delegate void HandleCallbacksDelegate(FuzzNetRequest[] requests);

        public string ClientVersion;
        public string ClientPlatform;
        public string ClientBuildType;
        /// <summary>
        /// Stays null until the request started in the constructor completes; a failed fetch stores
        /// "0" rather than leaving it null.
        /// </summary>
        private string requiredClientVersion = null;
        public string RequiredClientVersion
        {
            get { return requiredClientVersion; }
        }
        protected ConnectivityMonitor connectivityMonitor;

        /// <summary>
        /// PopulateRequestHeaders sends the numeric value of this enum, so THROW_ERROR goes out as
        /// "0" and REPORT_ERROR as "1"; reordering the members changes what is sent.
        /// </summary>
        public enum ErrorMode { THROW_ERROR, REPORT_ERROR, AnyError_ };
        [Serializable]
        public class Options
        {
            public ErrorMode errorMode;
            /// <summary>
            /// When true, an HTTP failure gives every request in the batch a network access error,
            /// so their callbacks still fire. When false they are left with neither error nor
            /// response, and HandleCallbacks skips them.
            /// </summary>
            public bool networkErrorAsSelnoRelError = false;
        }

        /// <summary>
        /// Sets defaultOptions before anything else, so the chained constructor can overwrite it
        /// afterwards. The version request starts immediately, and its callback may run after the
        /// constructor has returned.
        /// </summary>
        public BasicSelnoRelter(List<string> endPointUrls, int lPollingIntervalInSeconds = 30)
        {
            this.endPointUrls = endPointUrls;
            defaultOptions = new Options() { errorMode = ErrorMode.THROW_ERROR };

            // Any platform not listed, including the editor, reports "ios"; the chosen value is
            // used in the version path and in the clientplatform header.
            switch (UnityEngine.Application.platform)
            {
                case UnityEngine.RuntimePlatform.OSXWebPlayer:
                case UnityEngine.RuntimePlatform.WindowsWebPlayer:
                    ClientPlatform = "webplayer";
                    break;
                case UnityEngine.RuntimePlatform.IPhonePlayer:
                    ClientPlatform = "ios";
                    break;
                case UnityEngine.RuntimePlatform.Android:
                    ClientPlatform = "android";
                    break;
                case UnityEngine.RuntimePlatform.WebGLPlayer:
                    ClientPlatform = "webgl";
                    break;
                default:
                    ClientPlatform = "ios";
                    break;
            }

            // The path includes the platform string, for example
            // "/required-client-version/android" on Android.
            SelnoRelWWWSpool.SendRequest(endPointUrls.ToArray(), "/required-client-version/" + this.ClientPlatform, delegate (UnityEngine.WWW www)
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    requiredClientVersion = www.text;
                    UnityEngine.Debug.Log("[FuzzNet] Minimum Client Version for platform '" + this.ClientPlatform + "' is " + requiredClientVersion);
                }
                else
                {
                    requiredClientVersion = "0";
                    UnityEngine.Debug.LogError("[FuzzNet] Could not get required client version from fuzznet!");
                }
            });

            // Created last, after endPointUrls and ClientPlatform are set, and given this
            // instance.
            connectivityMonitor = new ConnectivityMonitor(this, lPollingIntervalInSeconds);
        }

        /// <summary>
        /// The chained constructor runs first, so its THROW_ERROR default is replaced by the given
        /// options.
        /// </summary>
        public BasicSelnoRelter(List<string> endPointUrls, Options defaultOptions, int lPollingIntervalInSeconds = 30) : this(endPointUrls, lPollingIntervalInSeconds)
        {
            this.defaultOptions = defaultOptions;
        }

        List<string> _endPointUrls = null;
        public List<string> endPointUrls
        {
            get { return _endPointUrls; }
            set { _endPointUrls = value; }
        }

        Options _defaultOptions;
        public Options defaultOptions
        {
            get { return _defaultOptions; }
            set { _defaultOptions = value; }
        }

        private Action<FuzzNetRequest> _defaultFuzzNetErrorCallback = null;
        public Action<FuzzNetRequest> defaultFuzzNetErrorCallback
        {
            get { return _defaultFuzzNetErrorCallback; }
        }

        HttpErrorCallbackDelegate httpErrorCallback = null;

        /// <summary>
        /// Holds one handler only: adding replaces any existing one after logging an error, and
        /// removing clears it whatever handler is passed.
        /// </summary>
        public event AllRequestResponsesDelegate OnResponseReceivedForRequests
        {
            add
            {
                if (_OnResponseReceivedForRequests != null)
                {
                    UnityEngine.Debug.LogError("[FuzzNet] OnResponseReceivedForRequests is being set, but it is not null! Replacing existing callback...");
                }
                _OnResponseReceivedForRequests = value;
            }
            remove
            {
                _OnResponseReceivedForRequests = null;
            }
        }

        /// <summary>
        /// Invoked by Send's reply callback with the batch and HandleCallbacks as the continuation;
        /// when null, HandleCallbacks runs directly.
        /// </summary>
        protected AllRequestResponsesDelegate _OnResponseReceivedForRequests = null;

        public event AllRequestsPreSendDelegate OnRequestsPreSend
        {
            add
            {
                if (_OnRequestsPreSend != null)
                {
                    UnityEngine.Debug.LogError("[FuzzNet] OnRequestsPreSend is being set, but it is not null! Replacing existing callback...");
                }
                _OnRequestsPreSend = value;
            }
            remove
            {
                _OnRequestsPreSend = null;
            }
        }

        /// <summary>
        /// Invoked by Send with the incoming batch and the send continuation; when null, the batch
        /// is sent at once.
        /// </summary>
        protected AllRequestsPreSendDelegate _OnRequestsPreSend = null;

        /// <summary>
        /// Forwards the per-frame tick to the connectivity monitor and does nothing when none
        /// exists.
        /// </summary>
        internal virtual void Update()
        {
            if (connectivityMonitor != null)
                connectivityMonitor.Update();
        }

        internal virtual void Destroy()
        {
            if (connectivityMonitor != null)
                connectivityMonitor.Destroy();

        }

        /// <summary>
        /// Compares with ToLowerInvariant, so "ABC" and "abc" count as the same endpoint. The new
        /// entry is added with its given casing, and only when no match is found.
        /// </summary>
        public void SafelyAddEndpoint(string endpointkey)
        {
            foreach (var varEndpoint in endPointUrls)
            {
                if (varEndpoint.ToLowerInvariant() == endpointkey.ToLowerInvariant())
                {
                    return;
                }
            }
            endPointUrls.Add(endpointkey);
        }

        /// <summary>
        /// Requests any request that inherits from FuzzNetRequest.
        /// </summary>
        /// <param name="request">Request object to send</param>
        public void Send(FuzzNetRequest request)
        {
            Send(new FuzzNetRequest[] { request }, null);
        }

        /// <summary>
        /// Requests any request that inherits from FuzzNetRequest.
        /// </summary>
        /// <param name="request">Request object to send</param>
        /// <param name="options">Options fed to fuzznet</param>
        public void Send(FuzzNetRequest request, Options options)
        {
            Send(new FuzzNetRequest[] { request }, options);
        }

        /// <summary>
        /// Null options fall back to defaultOptions at call time, and the closure captures that
        /// object. Replacing defaultOptions later therefore does not affect a batch already waiting
        /// in the pre-send hook.
        /// </summary>
        public virtual void Send(FuzzNetRequest[] incomingRequests, Options options)
        {

            if (options == null)
            {
                options = defaultOptions;
            }
            // Runs once the pre-send hook allows it, and works on the array it is given, which
            // need not be incomingRequests.
            HandleCallbacksDelegate handleCallbacksDelegate = delegate (FuzzNetRequest[] requests) {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                PopulateRequestHeaders(headers, options);

                /* This is ok serverside, but clientside we have no native JSON serialisation support */
                StringBuilder stringBuilder = new StringBuilder();
                // For two requests A and B the body is {"r": [A,B]}, with each part taken from
                // Serialise; a comma precedes an element unless it is the same object as
                // requests[0].
                stringBuilder.Append("{\"r\": [");
                foreach (FuzzNetRequest request in requests)
                {
                    if (request != requests[0])
                        stringBuilder.Append(",");
                    stringBuilder.Append(request.Serialise());
                    // Clearing both fields before the send lets HandleCallbacks tell which
                    // requests got no outcome from this reply.
                    request.fuzznetError = null;
                    request.fuzznetResponse = null;
                }
                stringBuilder.Append("]}");
                // Posts the UTF-8 body with the headers to "/api" using the endpoints list as
                // copied at this moment; the callback receives the WWW on success and on failure.
                SelnoRelWWWSpool.SendRequest(endPointUrls.ToArray(), "/api", GenerateRequestBytes(stringBuilder.ToString()), headers, delegate (UnityEngine.WWW www)
                {
                    if (string.IsNullOrEmpty(www.error))
                    {
                        HandleResponses(www, requests, options);
                    }
                    else
                    {
                        HandleHTTPError(www, requests, options);
                    }

                    // Runs after either branch, so the response hook and HandleCallbacks see the
                    // outcome already written onto each request.
                    if (_OnResponseReceivedForRequests != null)
                    {
                        _OnResponseReceivedForRequests(requests, HandleCallbacks);
                    }
                    else
                    {
                        HandleCallbacks(requests);
                    }
                });

            };
            if (_OnRequestsPreSend != null)
            {
                _OnRequestsPreSend(incomingRequests, handleCallbacksDelegate);
            }
            else
            {
                handleCallbacksDelegate(incomingRequests);
            }
        }

        /// <summary>
        /// Turns the JSON text into the posted body as UTF-8 bytes with no byte order mark;
        /// subclasses can override it to change the body encoding.
        /// </summary>
        protected virtual byte[] GenerateRequestBytes(string requestString)
        {
            UTF8Encoding shared = new UTF8Encoding();
            byte[] bytes = shared.GetBytes(requestString);
            return bytes;
        }

        /// <summary>
        /// Handles the callbacks. This is in the request handling method so we are guaranteed
        /// the return of fuzznetResponse or fuzznetError depending on which mode we are running it in.
        /// There are no conditions in this method, the responses determine what fires.
        /// </summary>
        /// <param name="requests">Requests.</param>
        protected void HandleCallbacks(FuzzNetRequest[] requests)
        {
            // For each request the completion callback runs first and the default error callback
            // second, the latter only when fuzznetError is set and a default callback exists.
            for (int i = 0; i < requests.Length; i++)
            {
                // Happens in three cases: the reply had fewer entries than requests, an entry
                // named an unknown class, or an HTTP error occurred without
                // networkErrorAsSelnoRelError.
                if (requests[i].fuzznetError == null && requests[i].fuzznetResponse == null)
                {
                    UnityEngine.Debug.LogWarning("[FuzzNet] FuzzNetResponse is empty and no FuzzNetError generated. Skipping callback.");
                    continue;
                }
                if (requests[i].fuzznetRequestCompleteCallback != null)
                {
                    requests[i].fuzznetRequestCompleteCallback(requests[i]);
                }
                if (requests[i].fuzznetError != null && defaultFuzzNetErrorCallback != null)
                {
                    defaultFuzzNetErrorCallback(requests[i]);
                }
            }
        }

        /// <summary>
        /// Reads the reply body from the WWW and passes it to the string overload.
        /// </summary>
        public virtual void HandleResponses(UnityEngine.WWW www, FuzzNetRequest[] requests, Options options)
        {
            HandleResponses(www.text, requests, options);

        }
        public virtual void HandleResponses(string responseString, FuzzNetRequest[] requests, Options options)
        {
            // A body that is not a JSON object, or whose "r" value is not an array, throws
            // UnityException with the raw text appended.
            Dictionary<string, object> serialisedResponses = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            if (serialisedResponses == null)
                throw new UnityEngine.UnityException("[FuzzNet] Fatal Error: Returned data is not JSON parsable. This should never happen. " + responseString);
            List<object> responses = serialisedResponses["r"] as List<object>;
            if (responses == null)
                throw new UnityEngine.UnityException("[FuzzNet] Fatal Error: Returned JSON is not in correct format, must have a root array called r. " + responseString);

            // Responses are matched to requests by position, so entry i belongs to requests[i].
            // The counter advances even for skipped entries to keep that pairing.
            int i = 0;
            foreach (Dictionary<string, object> serialisedResponse in responses)
            {
                // The "$classname" string picks the response type through SelnoRelObjectCreator;
                // the created object must derive from SelnoRelResponse for this cast.
                SelnoRelResponse fuzzNetResponse = (SelnoRelResponse)SelnoRelObjectCreator.CreateObject((string)serialisedResponse["$classname"]);
                if (fuzzNetResponse == null)
                {
                    UnityEngine.Debug.LogError("[FuzzNet] Server Error: " + (string)serialisedResponse["$classname"] + " is not a valid return type.");
                    i++;
                    continue;
                }
                fuzzNetResponse.Deserialise(serialisedResponse);
                // An error response sets fuzznetError and clears fuzznetResponse, and any other
                // response does the reverse, so at most one is set per request.
                if (fuzzNetResponse is FuzzNetError)
                {
                    requests[i].fuzznetError = (FuzzNetError)fuzzNetResponse;
                    requests[i].fuzznetResponse = null;
                    // Session authentication errors are logged only when running in the editor;
                    // other errors are logged on every platform.
                    if (fuzzNetResponse is SessionAuthenticationError)
                    {
                        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor)
                        {
                            UnityEngine.Debug.LogWarning("[FuzzNet] SessionAuthenticationError message: " + requests[i].fuzznetError.message);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("[FuzzNet] Server FuzzNetError message: " + requests[i].fuzznetError.message);
                    }
                }
                else
                {
                    requests[i].fuzznetError = null;
                    requests[i].fuzznetResponse = fuzzNetResponse;
                }
                i++;
            }
        }

        /// <summary>
        /// Handles transport failures, where no reply body is parsed.
        /// </summary>
        public virtual void HandleHTTPError(UnityEngine.WWW www, FuzzNetRequest[] requests, Options options)
        {
            //We create a fake fuzznetError here because nothing came back (no response), bad connection?
            if (options.networkErrorAsSelnoRelError)
            {
                SelnorelNetworkAccessError networkAccessError = new SelnorelNetworkAccessError();
                networkAccessError.message = www.error;
                foreach (FuzzNetRequest request in requests)
                {
                    request.fuzznetError = networkAccessError;
                }
            }
            // A set httpErrorCallback replaces the error log rather than adding to it.
            if (httpErrorCallback != null)
            {
                httpErrorCallback(www);
            }
            else
            {
                UnityEngine.Debug.LogError("[FuzzNet] Uncaught WWW Error: " + www.error);
            }
        }

        /// <summary>
        /// Always writes the errormode header, and writes each client header only when its field is
        /// non-null; existing keys in headers are overwritten. ClientPlatform is set by the
        /// constructor, so clientplatform is sent unless it is later set to null.
        /// </summary>
        public virtual void PopulateRequestHeaders(Dictionary<string, string> headers, Options options)
        {
            headers["errormode"] = ((int)options.errorMode).ToString();
            if (ClientVersion != null)
                headers["clientversion"] = ClientVersion;
            if (ClientPlatform != null)
                headers["clientplatform"] = ClientPlatform;
            if (ClientBuildType != null)
                headers["clientbuildtype"] = ClientBuildType;
        }

    }
}
