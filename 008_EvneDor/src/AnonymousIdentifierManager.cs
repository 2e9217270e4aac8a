using System;
using UnityEngine;
using System.Text;

namespace EvneDor{
    public class AnonymousIdentifierManager{

        private static string _anonymousIdentifier;

        public delegate void AnonymousIdentifierChangedCallback();
        public static event AnonymousIdentifierChangedCallback OnAnonymousIdentifierChanged;

        /// <summary>
        /// The AnonymousIdentifier for this user.
        /// </summary>
        /// <value>The anonymous identifier.</value>
        public static string AnonymousIdentifier {
            get {
                if(_anonymousIdentifier == null){
                    _anonymousIdentifier = PlayerPrefs.GetString("AnonymousIdentifier", "");
                    if(string.IsNullOrEmpty(_anonymousIdentifier))
                    {
                        GenerateNewAnonymousIdentifier();
                    }
                }
                return _anonymousIdentifier;
            }
            private set {
                _SetAnonymousIdentifier(value);
            }
        }

        private static void _SetAnonymousIdentifier(string value, bool provisional = false){
            var oldIdentifier = _anonymousIdentifier;
            _anonymousIdentifier = value;
            PlayerPrefs.SetString ("AnonymousIdentifier", _anonymousIdentifier);
            PlayerPrefs.SetString ("AnonymousIdentifierIsProvisional", provisional ? "true" : "false");
            PlayerPrefs.Save ();
            if (!string.IsNullOrEmpty(oldIdentifier) && !string.Equals(oldIdentifier, _anonymousIdentifier)) {
                if (OnAnonymousIdentifierChanged != null) {
                    OnAnonymousIdentifierChanged ();
                }
            }
        }

        /// <summary>
        /// Generates a new anonymous identifier for the current user.
        /// </summary>
        private static void GenerateNewAnonymousIdentifier() {
            var bytes = new byte[30];

            var csp = new System.Security.Cryptography.RNGCryptoServiceProvider();
                
            csp.GetBytes (bytes );
                
            _anonymousIdentifier = System.Convert.ToBase64String(bytes);

            _SetAnonymousIdentifier (_anonymousIdentifier, true);
        }


        /// <summary>
        /// Callback for when a user logs into a social network.
        /// </summary>
        /// <param name="Identifier">Identifier.</param>
        /// <param name="newIdentifierProcessComplete">Action to perform once the request is complete.</param>
        public static void OnSocialNetworkLogin(string Identifier, Action newIdentifierProcessComplete){

            if (Identifier != AnonymousIdentifier) {
                AnonymousIdentifier = Identifier;

                // lets 'refresh' the session
                if(ConnectivityMonitor.Primary != null){
                    ConnectivityMonitor.Primary.Monitor.RefreshSession((req)=>{
                        if(newIdentifierProcessComplete != null)
                        {
                            newIdentifierProcessComplete();
                        }
                    });
                } else {
                    if(newIdentifierProcessComplete != null)
                    {
                        newIdentifierProcessComplete();
                    }
                }
            } else {
                Debug.Log("[AnonymousIdentifier] Incoming Identifier (from Social Login) is already in place, no session refresh required!");
                if(newIdentifierProcessComplete != null)
                {
                    newIdentifierProcessComplete();
                }

            }
        }
        /// <summary>
        /// Callback for when a user logs out of social network
        /// </summary>
        /// <param name="callback">Action to perform once the request is complete.</param>
        public static void OnSocialNetworkLogout(Action callback = null){
            // Generate a new Identifier
            GenerateNewAnonymousIdentifier();
            // lets 'refresh' the session
            if(ConnectivityMonitor.Primary != null){
                ConnectivityMonitor.Primary.Monitor.RefreshSession((req)=>{
                    if(callback != null)
                    {
                        callback();
                    }
                });
            } else {
                if(callback != null)
                {
                    callback();
                }
            }
        }

        public static bool AnonymousIdentifierIsProvisional {
            get {
                string isProv = PlayerPrefs.GetString ("AnonymousIdentifierIsProvisional", "false");
                return isProv == "true";
            }
        }

        /// <summary>
        /// Process callback for when the server provides a new Identifier for a client.
        /// </summary>
        /// <param name="Identifier">Identifier.</param>
        public static void OnNewIdentifierProvidedByServer(string Identifier){
            Debug.Log("[AnonymousIdentifier] New Identifier has been provided by server, clash must have been detected.");
            AnonymousIdentifier = Identifier;
        }

        internal static void ConfirmProvisionalIdentifier()
        {
            AnonymousIdentifier = AnonymousIdentifier; // To fire off the callback to register session.
        }
    }
}
