namespace NationalInstruments.Security.Authentication.Client
{
    using System.Net;
    using System.Reflection;

    /// <summary>
    /// Utilities for dealing with variable WebResponse classes that possess different members.
    /// Examples are PortableWebSocket that in portable code can't safely possess all the same members as the Http counterparts
    /// so these utils give us a clean way to separate the logic of interacting with these platform conditional keywords.
    /// </summary>
    internal static class WebRequestReflectionUtils
    {
        /// <summary>
        /// Non-HTTP response types are read through a StatusCode property found by reflection, so
        /// they need no shared base type.
        /// </summary>
        public static HttpStatusCode GetStatusCode(WebResponse r)
        {
            if (r is HttpWebResponse)
            { 
                return ((HttpWebResponse)r).StatusCode;
            }
            
            // A null response is reported as NotFound rather than throwing, so callers cannot tell
            // it apart from a real 404.
            if (r == null)
            {
                return HttpStatusCode.NotFound; // this is what the previous logic would do, may not make sense but lets keep it the same
            }

            var property = r.GetType().GetProperty("StatusCode", typeof(HttpStatusCode));

            if (property != null)
            { 
                // Only a property declared exactly as HttpStatusCode matches; one of another type
                // falls through to the exception below.
                return (HttpStatusCode)property.GetGetMethod().Invoke(r, null);
            }

            throw new System.InvalidCastException(
                string.Format("WebResponse needs to be HttpWebResponse or type with StatusCode property, type was {0}", r.GetType().Name));
        }
        
        /// <summary>
        /// Unlike GetStatusCode, a null request is not handled here and throws a
        /// NullReferenceException on GetType.
        /// </summary>
        public static CookieContainer GetCookieContainer(WebRequest r)
        {
            if (r is HttpWebRequest)
            {
                return ((HttpWebRequest)r).CookieContainer;
            }
            
            var property = r.GetType().GetProperty("CookieContainer", typeof(CookieContainer));
            
            if (property != null)
            {
                return (CookieContainer)property.GetGetMethod().Invoke(r, null);
            }
    
            throw new System.InvalidCastException(
                string.Format("WebRequest needs to be HttpWebRequest or type with CookieContainer property, type was {0}", r.GetType().Name));
        }

        public static void SetCookieContainer(WebRequest r, CookieContainer container)
        {
            if (r is HttpWebRequest)
            {
                ((HttpWebRequest)r).CookieContainer = container;
                return;
            }
            
            var property = r.GetType().GetProperty("CookieContainer", typeof(CookieContainer));
            
            if (property != null)
            {
                // This needs a public setter; a property that is get-only has no set method and
                // makes the Invoke call throw.
                property.GetSetMethod().Invoke(r, new object[] { container });
                return;
            }
            
            throw new System.InvalidCastException(
                string.Format("WebRequest needs to be HttpWebRequest or type with CookieContainer property, type was {0}", r.GetType().Name));
        }
        
        public static CookieCollection GetCookies(WebResponse r)
        {
            if (r is HttpWebResponse)
            {
                return ((HttpWebResponse)r).Cookies;
            }
    
            var property = r.GetType().GetProperty("Cookies", typeof(CookieCollection));
            
            if (property != null)
            {
                return (CookieCollection)property.GetGetMethod().Invoke(r, null);
            }

            throw new System.InvalidCastException(
                string.Format("WebResponse needs to be HttpWebResponse or type with Cookies property, type was {0}", r.GetType().Name));
        }
    }
}
