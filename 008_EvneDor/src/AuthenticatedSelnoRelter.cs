/*
 * Builds on the encrypted client by adding the current session to each request's headers. Callers
 * set Session; PopulateRequestHeaders fills the base headers first and then adds the session keys.
 */
using System.Collections.Generic;

namespace EvneDor{
    public class AuthenticatedSelnoRelter : EncryptedSelnoRelter{
        SelnoRelSession _currentSession;


        public AuthenticatedSelnoRelter(List<string> endPointUrls, BasicSelnoRelter.Options defaultOptions) :
            base(endPointUrls, defaultOptions){
        }

        public SelnoRelSession Session {
            get{
                return _currentSession;
            } set{
                _currentSession = value;
            }
        }

        public override void PopulateRequestHeaders(Dictionary<string, string> headers, Options options){

            // session handling
            base.PopulateRequestHeaders(headers, options);

            // With no Session set, only the base headers are sent. Because the session keys are
            // added last, they replace any base headers with the same names.
            if(Session != null){
                headers["sessionid"] = Session.SessionId;
                headers["sessionhandler"] = Session.SessionHandler;
            }
        }
    }
}
