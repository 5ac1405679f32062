/*
 * Builds one Google Analytics event hit as the query string of a tracking-image GET request, then
 * sends it. The constructor sets the event action. GATrackingURL joins fixed hit fields, the
 * cookie string and the event fields into one URL, GATrackingEventURI wraps that URL and Fire
 * requests it. The cookie string uses DomainHash, which is computed once from the tracking domain
 * and cached, together with the current Unix time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

namespace ImmerseLib.ViewModel
{
    /// <summary>
    /// Tracks an event to Google Analytics (see also http://code.google.com/intl/ru-RU/apis/analytics/docs/)
    /// </summary>
    public class GATrackingEvent
    {
        /// <summary>
        /// Default event action; a caller passes it to the constructor to keep the default.
        /// </summary>
        public const string UpdateCheckAction = "UpdateCheck";

        #region Attributes

        private string GA_AccountCode = "UA-00000000-0";
        private string GA_TrackingDomain = "immersedapp.example";
        private string GA_PageTitle = "UpdateCheck";
        private string GA_PageURL = "/updatecheck";
        private string GA_EventCategory = "ImmersEd";
        private string GA_EventAction = UpdateCheckAction;

        /// <summary>
        /// Cache for DomainHash; zero means it has not been computed yet.
        /// </summary>
        private int _domainHash = 0;

        private int DomainHash
        {
            get
            {
                if (_domainHash == 0 && GA_TrackingDomain != null)
                {
                    int a = 0, c = 0;

                    // Folds the domain's characters, last to first, into a 28-bit value. Each step
                    // shifts left by 6 and keeps the low 28 bits, adds the character code plus
                    // that code shifted left by 14, then XORs any set bits 21 to 27 back down into
                    // bits 0 to 6.
                    for (var g = GA_TrackingDomain.Length - 1; g >= 0; g--)
                    {
                        int chint = GA_TrackingDomain[g];
                        a = ((a << 6) & 0xfffffff) + chint + (chint << 14);
                        c = a & 0xfe00000;
                        if (c != 0)
                        {
                            a = (a ^ (c >> 21));
                        }

                    }
                    _domainHash = a;
                }
                return _domainHash;
            }
        }
        
        /// <summary>
        /// Whole seconds since the Unix epoch for the given time, taken in UTC; the int cast drops
        /// the fraction.
        /// </summary>
        private static int GetUnixEpoch(DateTime dateTime)
        {
            var unixTime = dateTime.ToUniversalTime() -
                                       new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (int)unixTime.TotalSeconds;
        }

        /// <summary>
        /// Value for utmcc. The __utma part is the domain hash, a random number, the current time
        /// three times and a fixed 7, so hash 123, random 42 and time 1000 give
        /// 123.42.1000.1000.1000.7. The __utmz part adds fixed direct-traffic fields. The whole
        /// string is escaped once, so its '=', ';' and '+' stay inside the one parameter.
        /// </summary>
        private string UtmcCookieString
        {
            get
            {
                var random = new Random();
                string cookie, urchinName, urchinValue;
                string strValue = GetUnixEpoch(DateTime.Now).ToString();
                cookie = string.Format("{0}.{1}.{2}.{3}.{4}.7", DomainHash, random.Next(1000000000), strValue, strValue, strValue);
                urchinName = "utmcsr=(direct)|utmccn=(direct)|utmcmd=(none)";
                urchinValue = string.Format("{0}.{1}.1.1.{2}", DomainHash, strValue, urchinName);
                return Uri.EscapeDataString(string.Format("__utma={0};+__utmz={1};", cookie, urchinValue));
            }
        }
        #endregion
        #region Properties
        public Uri GATrackingEventURI
        {
            get
            {
                return new Uri(GATrackingURL);
            }
        }
        

        /// <summary>
        /// Each pair is written verbatim as key=value&amp;, so only the values escaped here are
        /// encoded: page title, cookie string and event. The other values are fixed text, numbers
        /// or the domain.
        /// </summary>
        public string GATrackingURL
        {
            get
            {
                Random random = new Random();
                var HitParams = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("utmwv", "4.7.2"), //GA version
                    new KeyValuePair<string, string>("utmn", random.Next(1000000000).ToString()),
                    new KeyValuePair<string, string>("utmhn", GA_TrackingDomain ?? string.Empty), //Host name
                    new KeyValuePair<string, string>("utmcs", "UTF-8"), //Text encoding used by the browser
                    new KeyValuePair<string, string>("utmsr", "-"), //Screen resolution
                    new KeyValuePair<string, string>("utmsc", "-"), //Screen colour depth
                    new KeyValuePair<string, string>("utmul", "-"), //Browser language
                    new KeyValuePair<string, string>("utmje", "0"), //Java enabled?
                    new KeyValuePair<string, string>("utmfl", "-"), //Flash version
                    new KeyValuePair<string, string>("utmdt", GA_PageTitle != null ? Uri.EscapeDataString(GA_PageTitle) : string.Empty), //Page title, which is a URL-encoded string
                    new KeyValuePair<string, string>("utmhid", random.Next(1000000000).ToString()), //ID
                    new KeyValuePair<string, string>("utmr", "-"),
                    new KeyValuePair<string, string>("utmp", GA_PageURL), //Page
                    new KeyValuePair<string, string>("utmac", GA_AccountCode ?? string.Empty), //Account
                    new KeyValuePair<string, string>("utmcc", UtmcCookieString) //Cookies
                };

                // Event field in the form 5(category*action), which is 5(ImmersEd*UpdateCheck)
                // with the defaults; it is URL-escaped as a whole.
                string GATrackingTitle = string.Format("5({0}*{1})", GA_EventCategory, GA_EventAction);
                HitParams.Add(new KeyValuePair<string, string>("utme", Uri.EscapeDataString(GATrackingTitle))); //Event Tracking
                HitParams.Add(new KeyValuePair<string, string>("gaq", "1"));
                HitParams.Add(new KeyValuePair<string, string>("utmt", "event"));

                var paramBuilder = new StringBuilder();
                foreach (var pair in HitParams)
                {
                    paramBuilder.Append(string.Format("{0}={1}&", pair.Key, pair.Value));
                }
                string urlQuery = paramBuilder.ToString();
                // Removes the last '&' the loop leaves; the list always has entries, so there is
                // always one to drop.
                urlQuery = urlQuery.Substring(0, urlQuery.Length - 1);
                return string.Format("http://www.google-analytics.com/__utm.gif?{0}", urlQuery);
            }

        }
        #endregion


        /// <summary>
        /// Replaces the UpdateCheck default; a null action appears as empty text in the event
        /// field.
        /// </summary>
        public GATrackingEvent(string actionName){
            GA_EventAction = actionName; //Setup custom update event
        }

        /// <summary>
        /// Sends the hit synchronously and blocks the caller until a response or a failure. The
        /// response is closed unread, and every exception is swallowed, so tracking cannot
        /// interrupt the caller.
        /// </summary>
        public void Fire() {
            try {
                var request = WebRequest.Create(GATrackingEventURI);
                request.GetResponse().Close();
            } catch { } //It's not the end of the world if we miss a google analytics request. Swallow the exception and pretend like it didn't happen.
        }
    }



}
