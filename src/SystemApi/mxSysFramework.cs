/*
 * Wraps remote configuration operations as asynchronous HTTP posts built by HttpPost: searching
 * items, reading and persisting properties, renaming, deleting, diagnostics and firmware changes.
 * Each public method builds a SysUri, adds named inputs, wraps the caller's callback and user data
 * in a State, and sends the request. A matching private Parse method then turns the XML result
 * elements into typed callback arguments and uses State.PostOrCall, so the callback runs on the
 * synchronization context that was current when the request began. Firmware changes chain a
 * BeginFirmwareChange request that returns a token before the real operation. Firmware status is
 * polled repeatedly until a terminal state arrives.
 */
namespace NationalInstruments.SystemApi
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Threading;
    using System.Xml.Linq;

    public class mxSysFramework
    {
        /// <summary>
        /// Carries a request's callback, URI and user data from the send call to the response
        /// handler. It is passed to SendRequest as the opaque state object and cast back in each
        /// Parse method.
        /// </summary>
        private class State
        {
            /// <summary>
            /// Captures SynchronizationContext.Current here, so the State must be created on the
            /// thread whose context should receive the callback. A null callback is rejected before
            /// any request is sent.
            /// </summary>
            public State(Delegate callback, SysUri uri, object userData)
            {
                if (callback == null) throw new ArgumentNullException("callback");

                this.SyncContext = SynchronizationContext.Current;
                this.Callback = callback;
                this.Uri = uri;
                this.UserData = userData;
            }


            public SynchronizationContext SyncContext
            {
                get;
                private set;
            }


            public Delegate Callback
            {
                get;
                private set;
            }


            /// <summary>
            /// Only set by PopulateOrRefreshProperties and PersistPropertyChanges. Their handlers
            /// update or clear this caller-owned bag and hand the same instance back.
            /// </summary>
            public SysPropertyBag InputData
            {
                get;
                set;
            }


            public SysUri Uri
            {
                get;
                private set;
            }


            /// <summary>
            /// The host the request was sent to. Handlers pass it to FixUri and ChangeHost so that
            /// returned URIs refer to that host.
            /// </summary>
            public string Host
            {
                get { return this.Uri.Host; }
            }


            public object UserData
            {
                get;
                private set;
            }


            /// <summary>
            /// With a captured context, the callback is queued and this returns at once. Without
            /// one, such as on a thread-pool thread, the callback runs inline on the calling thread
            /// before this returns.
            /// </summary>
            public void PostOrCall(SendOrPostCallback callback)
            {
                if (this.SyncContext != null)
                {
                    this.SyncContext.Post(callback, null);
                }
                else
                {
                    callback(null);
                }
            }
        }


        /// <summary>
        /// Adds the optional progress callback and the time of the latest poll to a state that is
        /// reused across every CheckFirmwareStatus request of one poll loop.
        /// </summary>
        private class FirmwareStatusState : State
        {
            /// <summary>
            /// The complete callback becomes the base Callback, so it must not be null; the
            /// progress callback may be null.
            /// </summary>
            public FirmwareStatusState(FirmwareProgressCallback progressCallback, FirmwareCompleteCallback completeCallback, SysUri uri, object userData) :
                base(completeCallback, uri, userData)
            {
                this.ProgressCallback = progressCallback;
            }


            public FirmwareCompleteCallback CompleteCallback
            {
                get { return (FirmwareCompleteCallback)this.Callback; }
            }


            public FirmwareProgressCallback ProgressCallback
            {
                get;
                private set;
            }


            /// <summary>
            /// Set just before each poll request is sent. The next poll is spaced from this send
            /// time rather than from the response time.
            /// </summary>
            public DateTime LastProgressUpdate
            {
                get;
                set;
            }
        }


        /// <summary>
        /// Minimum spacing between the starts of successive firmware status polls.
        /// </summary>
        private static TimeSpan FirmwareProgressPollingInterval = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Request timeout for diagnostics and device reset: 300000 ms is 300 seconds, or five
        /// minutes.
        /// </summary>
        private static int DiagnosticTimeoutMsec = 300000;
        private static int _schemaVersion;


        #region Constructors

        /// <summary>
        /// Derives the schema version from the first two numbers of this assembly's version. The
        /// full name has the form "Name, Version=a.b.c.d, ...", so splitting on commas gives "
        /// Version=a.b.c.d" as the second part. Splitting that on '=' and '.' yields " Version", a,
        /// b, c, d. The major number goes in the high 16 bits and the minor number in the low bits,
        /// so version 3.2 gives 3 * 65536 + 2 = 196610.
        /// </summary>
        static mxSysFramework()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = executingAssembly.FullName;
            var parts = assemblyName.Split(new char[] { ',' });
            var versionPart = parts[1];
            parts = versionPart.Split(new char[] { '=', '.' });
            var majorSchema = Int32.Parse(parts[1]);
            var minorSchema = Int32.Parse(parts[2]);

            _schemaVersion = (majorSchema << 16) + minorSchema;
        }


        /// <summary>
        /// Requires an IAuthenticator2, which HasReadPermissions relies on, although the
        /// Authenticator setter later accepts any IAuthenticator.
        /// </summary>
        public mxSysFramework(IAuthenticator2 authenticator)
        {
            if (authenticator == null)
            {
                throw new ArgumentNullException("authenticator");
            }

            this.Authenticator = authenticator;

            Init();
        }


        /// <summary>
        /// Starts out assuming a connected target with a known, running web server, so permission
        /// checks consult the authenticator until callers change these flags.
        /// </summary>
        private void Init()
        {
            this.IsTargetConnected = true;
            this.IsWebServerKnown = true;
            this.IsWebServerRunning = true;
            this.ServerPort = 3580;
            this.DefaultTimeout = 25000;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Computed once per process by the static constructor.
        /// </summary>
        public static int SchemaVersion
        {
            get { return _schemaVersion; }
        }


        public string TargetMacAddress
        {
            get;
            set;
        }


        public bool UseProxy
        {
            get;
            set;
        }


        public bool IsTargetConnected
        {
            get;
            set;
        }


        public bool IsWebServerKnown
        {
            get;
            set;
        }


        public bool IsWebServerRunning
        {
            get;
            set;
        }


        public bool IsLocked
        {
            get;
            set;
        }


        public string LockPassword
        {
            get;
            set;
        }


        public int ServerPort
        {
            get;
            set;
        }


        public int DefaultTimeout
        {
            get;
            set;
        }


        public IAuthenticator Authenticator
        {
            get
            {
                return this._authenticator;
            }

            set
            {
                this._authenticator = value;
            }
        }


        /// <summary>
        /// Creates a WebRequestFactory bound to this instance on first read. Assigning null makes
        /// the next read create a fresh one.
        /// </summary>
        public IRequestFactory RequestFactory
        {
            get
            {
                if (this._requestFactory == null)
                {
                    this._requestFactory = new WebRequestFactory(this);
                }

                return this._requestFactory;
            }

            set
            {
                this._requestFactory = value;
            }
        }


        private IAuthenticator _authenticator;
        private IRequestFactory _requestFactory;


        /// <summary>
        /// Decides access from the connection flags. If the target is disconnected or the web
        /// server is unknown, only reads are allowed. If the server is running and the
        /// authenticator is ready, the authenticator decides using the GetSystemConfiguration or
        /// SetSystemConfiguration permission. If the server is stopped, locked and has no lock
        /// password, only reads are allowed. Every other case, such as a running server whose
        /// authenticator is not ready, grants both reads and writes.
        /// </summary>
        private bool HasPermission(bool isRead)
        {
            if (!this.IsTargetConnected || !this.IsWebServerKnown)
            {
                return isRead;
            }

            if (this.IsWebServerRunning && this.Authenticator.IsReadyForUse)
            {
                return this.Authenticator.HasPermission(isRead ? "GetSystemConfiguration" : "SetSystemConfiguration");
            }
            else if (!this.IsWebServerRunning && this.IsLocked && string.IsNullOrEmpty(this.LockPassword))
            {
                return isRead;
            }

            return true;
        }


        /// <summary>
        /// Returns null when the answer is unknown.
        /// </summary>
        public bool? HasReadPermissions
        {
            get
            {
                // An authenticator without IAuthenticator2 cannot report whether its permissions
                // are known, so reads are granted outright.
                var authenticator = this.Authenticator as IAuthenticator2;
                if (authenticator == null)
                {
                    return true;
                }

                // The answer is unknown when the server's existence is unknown, or when the server
                // runs but the authenticator has not yet learned its permissions.
                if (!this.IsWebServerKnown || (this.IsWebServerRunning && !authenticator.PermissionsAreKnown))
                {
                    return null;
                }

                return HasPermission(isRead: true);
            }
        }


        /// <summary>
        /// Never null: unlike reads, write permission has no unknown state, and it comes out true
        /// through HasPermission's final branch when no rule restricts it.
        /// </summary>
        public bool HasWritePermissions
        {
            get
            {
                return HasPermission(isRead: false);
            }
        }

        #endregion Properties


        #region Framework API methods

        /// <summary>
        /// On a failed request the callback receives an empty list, never null.
        /// </summary>
        public delegate void SearchForItemsAndPropertiesCallback(List<SysPropertyBag> bags, mxSysErrorCode result, object userData);



        public void SearchForItemsAndProperties(string targetURI, SearchForItemsAndPropertiesCallback callback, object userData)
        {
            // An unfiltered search is the filtered one with FilterMode.All and no filter bag.
            this.SearchForItemsAndPropertiesFiltered(targetURI, FilterMode.All, null, callback, userData);
        }


        /// <summary>
        /// Sends the filter mode, the number of filter bags (1 when a filter is given, otherwise 0)
        /// and the filter bag itself. The URI is built with allowConfigQueries false, unlike the
        /// per-item calls, which pass true.
        /// </summary>
        public void SearchForItemsAndPropertiesFiltered(string targetURI, FilterMode mode, SysPropertyBag filter, SearchForItemsAndPropertiesCallback callback, object userData)
        {
            // Construct a Web request
            var uri = new SysUri(targetURI, allowConfigQueries: false);
            var post = HttpPost.CreateOpenPost(this, uri, "SearchForItemsAndProperties", "PropertyBags");
            post.AddPostInput("FilterMode", (int)mode);
            post.AddPostInput("NbrBags", filter == null ? 0 : 1);
            post.AddPostInput(filter);
            var myState = new State(callback, uri, userData);
            post.SendRequest(this.ParseSearchForItemsAndPropertiesFiltered, myState);
        }
        
        
        /// <summary>
        /// Runs on the requester's context through PostOrCall. Only an exact S_OK with elements
        /// present is parsed. Each PropertyBag child of the first element becomes a SysPropertyBag,
        /// filled from its Property children and with its URI fixed to the request host. Any other
        /// result still reaches the callback, with an empty list.
        /// </summary>
        private void ParseSearchForItemsAndPropertiesFiltered(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                var results = new List<SysPropertyBag>();

                if (result == mxSysErrorCode.S_OK && resultElements != null)
                {
                    var resultsAsXml = resultElements[0]; // FOR expects 1 result element
                    foreach (var bagElem in resultsAsXml.Elements("PropertyBag"))
                    {
                        var bag = new SysPropertyBag();
                        foreach (var prop in bagElem.Elements("Property"))
                        {
                            bag.SetProperty(prop);
                        }
                        bag.FixUri(myState.Host);
                        results.Add(bag);
                    }
                }

                // This cast must match the delegate type stored by
                // SearchForItemsAndPropertiesFiltered, since State holds the callback as a plain
                // Delegate.
                var callback = (SearchForItemsAndPropertiesCallback)myState.Callback;
                callback(results, result, myState.UserData);
            });
        }


        public delegate void SearchForItemNamesCallback(IEnumerable<String> uris, mxSysErrorCode result, object userData);


        public void SearchForItemNames(string targetURI, SearchForItemNamesCallback callback, object userData)
        {
            // Construct a Web request
            var uri = new SysUri(targetURI, allowConfigQueries: false);
            var post = HttpPost.CreateOpenPost(this, uri, "SearchForItemNames", "URIs");
            var myState = new State(callback, uri, userData);
            post.SendRequest(this.ParseSearchForItemNames, myState);
        }


        /// <summary>
        /// Collects every URI descendant of the first result element at any depth, each rewritten
        /// by SysUri.ChangeHost to the request host. A failure yields an empty list.
        /// </summary>
        private void ParseSearchForItemNames(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                var results = new List<string>();

                if (result == mxSysErrorCode.S_OK && resultElements != null)
                {
                    var resultsAsXml = resultElements[0]; // FOR expects 1 result element
                    results = resultsAsXml.Descendants("URI").Select(u => SysUri.ChangeHost(u.Value, myState.Host)).ToList();
                }

                var callback = (SearchForItemNamesCallback)myState.Callback;
                callback(results, result, myState.UserData);
            });
        }

        
        /// <summary>
        /// Properties of the item are passed back as a collection of property name-value pairs.  
        /// </summary>
        public delegate void GetPropertiesOfItemCallback(SysPropertyBag bag, mxSysErrorCode result, object userData);


        public void GetPropertiesOfItem(string itemURI, GetPropertiesOfItemCallback callback, object userData)
        {
            // construct a Web request
            var uri = new SysUri(itemURI, allowConfigQueries: true);
            var post = HttpPost.CreateOpenPost(this, uri, "GetPropertiesOfItem", "PropertyBag");
            var myState = new State(callback, uri, userData);
            post.SendRequest(this.ParseGetPropertiesOfItem, myState);
        }


        /// <summary>
        /// A new bag is always returned, so the callback never receives null; it is empty on
        /// failure. On S_OK the Property children of the first result element fill the bag and its
        /// URI is fixed to the request host.
        /// </summary>
        private void ParseGetPropertiesOfItem(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                var bag = new SysPropertyBag();

                if (result == mxSysErrorCode.S_OK && resultElements != null)
                {
                    var resultsAsXml = resultElements[0];   // FOR expects 1 result element
                    foreach (var prop in resultsAsXml.Elements("Property"))
                    {
                        bag.SetProperty(prop);
                    }
                    bag.FixUri(myState.Host);
                }

                var callback = (GetPropertiesOfItemCallback)myState.Callback;
                callback(bag, result, myState.UserData);
            });
        }


        public delegate void EnumSystemExpertsCallback(IEnumerable<mxSysExpertInfo> experts, mxSysErrorCode result, object userData);


        /// <summary>
        /// Enumerates the installed system experts that are able to 
        /// configure the specified VI  server(s).  
        /// </summary>
        public void EnumSystemExperts(string targetURI, EnumSystemExpertsCallback callback, object userData)
        {
            // construct a Web request
            var uri = new SysUri(targetURI, allowConfigQueries: false);
            var post = HttpPost.CreateOpenPost(this, uri, "EnumSystemExperts", "SystemExperts");
            var myState = new State(callback, uri, userData);
            post.SendRequest(this.ParseEnumSystemExperts, myState);
        }


        /// <summary>
        /// Passes null experts on failure. On success the Select is lazy, so the productID,
        /// productDisplayName, productVersion and programmaticName attributes are read only when
        /// the callback enumerates the sequence, and again on every enumeration.
        /// </summary>
        private void ParseEnumSystemExperts(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                IEnumerable<mxSysExpertInfo> systemExperts = null;

                if (result == mxSysErrorCode.S_OK && resultElements != null)
                {
                    var resultsAsXml = resultElements[0];   // FOR expects 1 result element
                    systemExperts = resultsAsXml.Descendants("ExpertInfo").Select(
                        systemExpert => 
                            new mxSysExpertInfo((Guid)systemExpert.Attribute("productID"),
                                                systemExpert.Attribute("productDisplayName").Value,
                                                systemExpert.Attribute("productVersion").Value,
                                                systemExpert.Attribute("programmaticName").Value));
                }

                var callback = (EnumSystemExpertsCallback)myState.Callback;
                callback(systemExperts, result, myState.UserData);
            });
        }


        public void RegisterNotificationCallback(string targetURI, mxSysNotificationHandler caller)
        {
            throw new Exception("The method or operation is not implemented.");
        }



        /// <summary>
        /// This function populates a propertybag, or 
        /// refreshes the values of tags already contained within the propertyBag
        /// </summary>
        public delegate void PopulateOrRefreshPropertiesCallback(SysPropertyBag bag, mxSysErrorCode result, object userData);


        /// <summary>
        /// The item URI comes from the bag's ItemURI property, so the bag must already carry one.
        /// The requested tags are sent as a list and async notification is always off. The bag is
        /// kept in InputData so the response can update it in place.
        /// </summary>
        public void PopulateOrRefreshProperties(SysPropertyBag bag, PopulateOrRefreshPropertiesCallback callback, object userData, params AttributeTagID[] tags)
        {
            // construct a Web request
            var uri = new SysUri(bag.GetProperty<string>(AttributeTagID.ItemURI), allowConfigQueries: true);
            var post = HttpPost.CreateOpenPost(this, uri, "PopulateOrRefreshProperties", "PropertyBag");

            //the API will want a list of tags PopulateOrRefreshProperties
            post.AddPostInput((IEnumerable<AttributeTagID>)tags);
            //and asynchNotification, which we always Specify as false       
            post.AddPostInput("AllowAsyncNotification", false);
            var myState = new State(callback, uri, userData);
            myState.InputData = bag;

            post.SendRequest(this.ParsePopulateOrRefreshProperties, myState);
        }


        /// <summary>
        /// Accepts any result at or above S_OK, not just S_OK, so higher codes also apply the
        /// returned Property elements. Each element is set on the caller's bag, which is passed
        /// back whatever the result, unchanged on failure.
        /// </summary>
        private void ParsePopulateOrRefreshProperties(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                if (result >= mxSysErrorCode.S_OK && resultElements != null)
                {
                    var bagResults = resultElements[0]; // FOR expects 1 result element
                    foreach (var prop in bagResults.Elements("Property"))
                    {
                        myState.InputData.SetProperty(prop);
                    }
                }

                var callback = (PopulateOrRefreshPropertiesCallback)myState.Callback;
                callback(myState.InputData, result, myState.UserData);
            });
        }


        /// <summary>
        /// Returns a new empty bag on each call, for use as the filter of
        /// SearchForItemsAndPropertiesFiltered.
        /// </summary>
        public SysPropertyBag CreateFilterBag()
        {
            return new SysPropertyBag();
        }


        public void SetPreferredLocale(Locale locale)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        public delegate void RenameAliasCallback(bool conflictExisted, string conflictChangedURI, string itemChangedUri, mxSysErrorCode result, object userData);


        /// <summary>
        /// Renaming uses an authenticated post without encryption and sends the new name and the
        /// validation mode as an integer.
        /// </summary>
        public void RenameAlias(string itemURI, string newName, RenameValidationMode mode, RenameAliasCallback callback, object userData)
        {
            // construct a Web request
            var uri = new SysUri(itemURI, allowConfigQueries: true);
            var post = HttpPost.CreateAuthenticatedPost(this, uri, "RenameAlias", false, "RenameAliasResult");
            post.AddPostInput("ItemName", newName);
            post.AddPostInput("RenameValidationMode", (int)mode);
            var myState = new State(callback, uri, userData);
            post.SendRequest(this.ParseRenameAlias, myState);
        }


        /// <summary>
        /// On S_OK, reads conflictExisted from the first element and expects exactly two URIs under
        /// its URIs child. The first is the conflicting item's changed URI and the second is the
        /// renamed item's. Any other count leaves both URIs null, as does failure.
        /// </summary>
        private void ParseRenameAlias(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                string conflictChangedURI = null;
                string itemChangedUri = null;
                bool conflictExisted = false;

                if (result == mxSysErrorCode.S_OK && resultElements != null)
                {
                    var resultsAsXml = resultElements[0];   // FOR expects 1 result element
                    conflictExisted = this.ParseBoolAttribute(resultsAsXml, "conflictExisted");
                    var uriContainerElem = resultsAsXml.Element("URIs");
                    if (uriContainerElem != null)
                    {
                        var strings = uriContainerElem.Descendants("URI").Select(u => SysUri.ChangeHost(u.Value, myState.Host)).ToList();
                        if (strings.Count == 2)
                        {
                            conflictChangedURI = strings[0];
                            itemChangedUri = strings[1];
                        }
                    }
                }

                var callback = (RenameAliasCallback)myState.Callback;
                callback(conflictExisted, conflictChangedURI, itemChangedUri, result, myState.UserData);
            });
        }


        public delegate void PersistPropertyChangesCallback(bool requiresRestart, string detailedResult, mxSysErrorCode result, object userData);



        /// <summary>
        /// Convenience overload that persists without encryption.
        /// </summary>
        public void PersistPropertyChanges(SysPropertyBag bag, bool validateOnlyWithoutSaving, PersistPropertyChangesCallback callback, object userData)
        {
            PersistPropertyChanges(bag, validateOnlyWithoutSaving, false, callback, userData);
        }


        /// <summary>
        /// Only the bag's changed tags are sent. With none changed, the callback is invoked
        /// synchronously on the calling thread with S_FALSE, with no request and no synchronization
        /// context involved.
        /// </summary>
        public void PersistPropertyChanges(SysPropertyBag bag, bool validateOnlyWithoutSaving, bool shouldEncrypt, PersistPropertyChangesCallback callback, object userData)
        {
            var tags = bag.ChangedTags as List<AttributeTagID>;

            if (tags.Count == 0)
            {
                // Nothing changed, just return.
                callback(false, String.Empty, mxSysErrorCode.S_FALSE, userData);
                return;
            }

            // construct a Web request
            var uri = new SysUri(bag.GetProperty<string>(AttributeTagID.ItemURI), allowConfigQueries: true);
            var post = HttpPost.CreateAuthenticatedPost(this, uri, "PersistPropertyChanges", shouldEncrypt, "PersistChanges", "DetailedResult");

            // Both the whole bag and the changed tag list are sent, with ValidateOnly set to 1 to
            // validate without saving or 0 to save.
            post.AddPostInput(bag);
            post.AddPostInput((IEnumerable<AttributeTagID>)tags);
            post.AddPostInput("ValidateOnly", validateOnlyWithoutSaving ? 1 : 0);
            var myState = new State(callback, uri, userData);
            myState.InputData = bag;

            post.SendRequest(this.ParsePersistPropertyChanges, myState);
        }


        /// <summary>
        /// The detailed result comes from the second result element on every outcome, so it can
        /// accompany a failure. Only on S_OK with at least one element is requiresRestart read and
        /// the bag's changed tags cleared, so a failed request leaves the changes pending for
        /// another attempt.
        /// </summary>
        private void ParsePersistPropertyChanges(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                var requiresRestart = false;
                var detailedResult = GetResultElementValue(resultElements, 1);

                if (result == mxSysErrorCode.S_OK && resultElements != null && (resultElements.Length > 0))
                {
                    var resultsAsXml = resultElements[0];   // FOR expects 1 result element
                    requiresRestart = this.ParseBoolAttribute(resultsAsXml, "requiresRestart");
                    myState.InputData.ClearChangedTags();
                }

                var callback = (PersistPropertyChangesCallback)myState.Callback;
                callback(requiresRestart, detailedResult, result, myState.UserData);
            });
        }


        public delegate void PerformDeviceResetCallback(mxSysErrorCode result, object userData);


        /// <summary>
        /// Zero is accepted as a mode; only negative values are rejected, before any request is
        /// sent. This request uses the longer diagnostic timeout.
        /// </summary>
        public void PerformDeviceReset(string itemURI, int mode, PerformDeviceResetCallback callback, object userData)
        {
            if (mode < 0)
            {
                throw new ArgumentOutOfRangeException("mode", "The mode must be a positive number");
            }

            // construct a Web request
            var uri = new SysUri(itemURI, allowConfigQueries: true);
            var post = HttpPost.CreateAuthenticatedPost(this, uri, "PerformDeviceReset", false, mxSysFramework.DiagnosticTimeoutMsec, "DeleteResult", "DetailedResult");
            post.AddPostInput("DiagnosticMode", mode);
            var myState = new State(callback, uri, userData);

            post.SendRequest(this.ParsePerformDeviceReset, myState);
        }


        /// <summary>
        /// Only the result code is passed on; the DeleteResult and DetailedResult elements are not
        /// read.
        /// </summary>
        private void ParsePerformDeviceReset(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                var callback = (PerformDeviceResetCallback)myState.Callback;
                callback(result, myState.UserData);
            });
        }


        public delegate void DiagnosticCallback(string detailedResult, mxSysErrorCode result, object userData);


        /// <summary>
        /// Uses the same mode rule as PerformDeviceReset. The detailed result is the text of the
        /// first result element, or null when there is none.
        /// </summary>
        public void DiagnosticSelfTest(string itemURI, int mode, DiagnosticCallback callback, object userData)
        {
            if (mode < 0)
            {
                throw new ArgumentOutOfRangeException("mode", "The mode must be a positive number");
            }

            // construct a Web request
            var uri = new SysUri(itemURI, allowConfigQueries: true);
            var post = HttpPost.CreateAuthenticatedPost(this, uri, "DiagnosticSelfTest", false, mxSysFramework.DiagnosticTimeoutMsec, "DetailedResult");
            post.AddPostInput("DiagnosticMode", mode);
            var myState = new State(callback, uri, userData);
            post.SendRequest(this.ParseDiagnosticSelfTest, myState);
        }


        private void ParseDiagnosticSelfTest(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                string detailedResult = GetResultElementValue(resultElements);
                var callback = (DiagnosticCallback)myState.Callback;
                callback(detailedResult, result, myState.UserData);
            });
        }


        /// <summary>
        /// Invoke the self-calibration method for the item.
        /// </summary>
        public void DiagnosticSelfCalibrate(string itemURI, DiagnosticCallback callback, object userData)
        {
            // construct a Web request
            var uri = new SysUri(itemURI, allowConfigQueries: true);
            var post = HttpPost.CreateAuthenticatedPost(this, uri, "DiagnosticSelfCalibrate", false, mxSysFramework.DiagnosticTimeoutMsec, "DetailedResult");
            var myState = new State(callback, uri, userData);
            post.SendRequest(this.ParseDiagnosticSelfCalibrate, myState);
        }


        private void ParseDiagnosticSelfCalibrate(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                string detailedResult = GetResultElementValue(resultElements);
                var callback = (DiagnosticCallback)myState.Callback;
                callback(detailedResult, result, myState.UserData);
            });
        }


        public delegate void DeleteItemCallback(bool otherItemsAlsoDeleted, string detailedResult, mxSysErrorCode result, object userData);


        /// <summary>
        /// The delete mode is sent as its integer value. The response carries DeleteResult then
        /// DetailedResult, which ParseDeleteItem reads by index.
        /// </summary>
        public void DeleteItem(string itemURI, DeleteValidationMode mode, DeleteItemCallback callback, object userData)
        {
            // construct a Web request
            var uri = new SysUri(itemURI, allowConfigQueries: true);
            var post = HttpPost.CreateAuthenticatedPost(this, uri, "DeleteItem", false, "DeleteResult", "DetailedResult");
            post.AddPostInput("DeleteMode", (int)mode);
            var myState = new State(callback, uri, userData);
            post.SendRequest(this.ParseDeleteItem, myState);
        }


        /// <summary>
        /// detailedResult is read from the second element regardless of outcome, while
        /// otherItemsDeleted is read from the first element only on S_OK.
        /// </summary>
        private void ParseDeleteItem(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                var otherItemsAlsoDeleted = false;
                string detailedResult = GetResultElementValue(resultElements, elementIndex: 1);

                if (result == mxSysErrorCode.S_OK && resultElements != null && resultElements.Length > 0)
                {
                    var resultsAsXml = resultElements[0];   // FOR expects 1 result element
                    otherItemsAlsoDeleted = this.ParseBoolAttribute(resultsAsXml, "otherItemsDeleted");
                }

                var callback = (DeleteItemCallback)myState.Callback;
                callback(otherItemsAlsoDeleted, detailedResult, result, myState.UserData);
            });
        }


        /// <summary>
        /// The internal first step of every firmware change. The token goes to the continuation
        /// supplied by this class, never directly to user code.
        /// </summary>
        private delegate void BeginFirmwareChangeCallback(string requestTokenID, mxSysErrorCode result);


        /// <summary>
        /// The image length is sent as an int. UpdateFirmwareVersion and EraseFirmware send 0.
        /// </summary>
        private void InternalBeginFirmwareChange(string itemURI, bool stopTasksAutomatically, long imageLengthInBytes, BeginFirmwareChangeCallback callback)
        {
            // construct a Web request
            var uri = new SysUri(itemURI, allowConfigQueries: true);
            var post = HttpPost.CreateFirmwarePost(this, uri, "BeginFirmwareChange", "DetailedResult");
            post.AddPostInput("StopTasks", stopTasksAutomatically);
            post.AddPostInput("ImageLength", (int)imageLengthInBytes);

            var myState = new State(callback, uri, null);   // no user data returned outside this class

            post.SendRequest(this.ParseBeginFirmwareChange, myState);
        }


        /// <summary>
        /// The value of the first result element is the request token, or null when no element came
        /// back. The continuation also receives the result code so it can check for failure first.
        /// </summary>
        private void ParseBeginFirmwareChange(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                var detailedResult = GetResultElementValue(resultElements, 0);
                var callback = (BeginFirmwareChangeCallback)myState.Callback;
                callback(detailedResult, result);
            });
        }


        public delegate void FirmwareUpdateCallback(mxSysErrorCode result, object userData);


        /// <summary>
        /// Runs two requests in sequence, and the continuation runs once the begin step answers, on
        /// the context captured by its State. If the begin step fails, the caller's callback gets
        /// its result directly. Otherwise the token, overwrite flag and version go out in a second
        /// post, whose State captures the context current inside the continuation.
        /// </summary>
        public void UpdateFirmwareVersion(string itemURI, bool stopTasksAutomatically, bool alwaysOverwrite, string firmwareVersion, FirmwareUpdateCallback callback, object userData)
        {
            this.InternalBeginFirmwareChange(itemURI, stopTasksAutomatically, 0, delegate(string requestTokenID, mxSysErrorCode beginChangeResult)
            {
                if (beginChangeResult != mxSysErrorCode.S_OK)
                {
                    callback(beginChangeResult, userData);
                    return;
                }
                // construct a Web request
                var uri = new SysUri(itemURI, allowConfigQueries: true);
                var post = HttpPost.CreateFirmwarePost(this, uri, "UpdateFirmwareVersion");
                post.AddPostInput("RequestToken", requestTokenID);
                post.AddPostInput("Overwrite", alwaysOverwrite);
                post.AddPostInput("FirmwareVersion", firmwareVersion);
                var myState = new State(callback, uri, userData);
                post.SendRequest(this.ParseUpdateFirmware, myState);
            });
        }



        /// <summary>
        /// Wraps the array in a MemoryStream and defers to the Stream overload.
        /// </summary>
        public void UpdateFirmwareImage(string itemURI, bool stopTasksAutomatically, bool alwaysOverwrite, string imageName, byte[] image, FirmwareUpdateCallback callback, object userData)
        {
            Stream stream = new MemoryStream(image);
            UpdateFirmwareImage(itemURI, stopTasksAutomatically, alwaysOverwrite, imageName, stream, callback, userData);
        }


        /// <summary>
        /// An empty image throws before any request is sent. The stream's length is reported in the
        /// begin step, and the stream is then attached under the given name as the upload contents
        /// of the second post.
        /// </summary>
        public void UpdateFirmwareImage(string itemURI, bool stopTasksAutomatically, bool alwaysOverwrite, string imageName, Stream image, FirmwareUpdateCallback callback, object userData)
        {
            if (image.Length == 0)
            {
                SysApiException.throwSysException(mxSysErrorCode.E_SYSAPI_FIRMWARE_BAD_IMAGE);
            }

            this.InternalBeginFirmwareChange(itemURI, stopTasksAutomatically, image.Length, delegate(string requestTokenID, mxSysErrorCode beginChangeResult)
            {
                if (beginChangeResult != mxSysErrorCode.S_OK)
                {
                    callback(beginChangeResult, userData);
                    return;
                }
                // construct a Web request
                var uri = new SysUri(itemURI, allowConfigQueries: true);
                var post = HttpPost.CreateFirmwarePost(this, uri, "UpdateFirmwareImage", -1);
                post.AddPostInput("RequestToken", requestTokenID);
                post.AddPostInput("Overwrite", alwaysOverwrite);
                post.SetUploadConents(imageName, image);

                var myState = new State(callback, uri, userData);
                post.SendRequest(this.ParseUpdateFirmware, myState);
            });
        }


        /// <summary>
        /// Follows the same two-step sequence as UpdateFirmwareVersion, sending only the token in
        /// the second post.
        /// </summary>
        public void EraseFirmware(string itemURI, bool stopTasksAutomatically, FirmwareUpdateCallback callback, object userData)
        {
            this.InternalBeginFirmwareChange(itemURI, stopTasksAutomatically, 0, delegate(string requestTokenID, mxSysErrorCode beginChangeResult)
            {
                if (beginChangeResult != mxSysErrorCode.S_OK)
                {
                    callback(beginChangeResult, userData);
                    return;
                }
                // construct a Web request
                var uri = new SysUri(itemURI, allowConfigQueries: true);
                var post = HttpPost.CreateFirmwarePost(this, uri, "EraseFirmware");
                post.AddPostInput("RequestToken", requestTokenID);
                var myState = new State(callback, uri, userData);
                post.SendRequest(this.ParseUpdateFirmware, myState);
            });
        }


        /// <summary>
        /// Shared by all three firmware operations; it forwards only the result code.
        /// </summary>
        private void ParseUpdateFirmware(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (State)state;
            myState.PostOrCall(delegate(object param)
            {
                var callback = (FirmwareUpdateCallback)myState.Callback;
                callback(result, myState.UserData);
            });
        }


        public delegate void FirmwareProgressCallback(FirmwareUpdateStatus state, int percentComplete, mxSysErrorCode result, object userData);


        public delegate void FirmwareCompleteCallback(FirmwareUpdateStatus state, string detailedResult, mxSysErrorCode result, object userData);


        /// <summary>
        /// Starts a poll loop that repeats CheckFirmwareStatus with one shared FirmwareStatusState
        /// until the device reports a non-negative state.
        /// </summary>
        public void PollFirmwareStatus(string itemURI, FirmwareProgressCallback progressCallback, FirmwareCompleteCallback completeCallback, object userData)
        {
            var uri = new SysUri(itemURI, allowConfigQueries: true);
            var myState = new FirmwareStatusState(progressCallback, completeCallback, uri, userData);

            this.InternallPollFirmwareStatus(myState);
        }


        /// <summary>
        /// Records the send time before sending, so the delay before the next poll is measured from
        /// this request.
        /// </summary>
        private void InternallPollFirmwareStatus(FirmwareStatusState state)
        {
            var post = HttpPost.CreateOpenPost(this, state.Uri, "CheckFirmwareStatus", "CheckFirmwareResult", "DetailedResult");
            state.LastProgressUpdate = DateTime.Now;
            post.SendRequest(this.ParseCheckFirmwareStatus, state);
        }


        /// <summary>
        /// Reads state and percentComplete from the first element as hex integers. A parse failure
        /// turns a non-negative result into E_SYSAPI_RESPONSE_SYNTAX but leaves an error result as
        /// it is. A state at or above zero ends the loop through the complete callback, along with
        /// the second element's text. A negative state schedules another poll.
        /// </summary>
        private void ParseCheckFirmwareStatus(XElement[] resultElements, mxSysErrorCode result, object state)
        {
            var myState = (FirmwareStatusState)state;
            myState.PostOrCall(delegate(object param)
            {
                //extract the results
                var firmwareState = FirmwareUpdateStatus.ReadyPendingAutoRestart;
                int percentComplete = 0;
                if (resultElements != null && resultElements.Length > 0)
                {
                    var resultsAsXml = resultElements[0];
                    if (resultsAsXml != null)
                    {
                        try
                        {
                            firmwareState = (FirmwareUpdateStatus)this.ParseIntAttribute(resultsAsXml, "state");
                            percentComplete = this.ParseIntAttribute(resultsAsXml, "percentComplete");
                        }
                        catch (Exception)
                        {
                            if (result >= 0)
                            {
                                result = mxSysErrorCode.E_SYSAPI_RESPONSE_SYNTAX;
                            }
                        }
                    }
                }

                if (firmwareState >= 0)
                {
                    // we are complete
                    if (myState.CompleteCallback != null)
                    {
                        var detailedResult = GetResultElementValue(resultElements, 1);
                        myState.CompleteCallback(firmwareState, detailedResult, result, myState.UserData);
                    }
                    return;
                }
                // Zero percent is not reported, so the first progress callback comes only once the
                // device reports some progress.
                if (myState.ProgressCallback != null && percentComplete > 0)
                {
                    myState.ProgressCallback(firmwareState, percentComplete, result, myState.UserData);
                }
                //setup a timer for the next callback
                var delta = myState.LastProgressUpdate + mxSysFramework.FirmwareProgressPollingInterval - DateTime.Now;
                if (delta <= TimeSpan.Zero)
                {
                    //we are already past the poll time - do it again now
                    this.InternallPollFirmwareStatus(myState);
                }
                else if (myState.SyncContext == null)
                {
                    // Without a synchronization context this runs on the response thread, which
                    // has no dispatcher to tick a DispatcherTimer, so a thread-pool timer waits.
                    Timer poll = null;
                    // The timer is built without a due time and armed by Change, so poll is
                    // assigned before the callback can run. The infinite period makes it fire
                    // once, and it disposes itself before polling.
                    poll = new Timer(delegate { poll.Dispose(); this.InternallPollFirmwareStatus(myState); });
                    poll.Change(delta, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    // The DispatcherTimer belongs to the current thread's dispatcher, which is
                    // where this callback was posted, so the next poll starts there. Stopping it
                    // in Tick makes it fire only once.
                    var timer = new DispatcherTimer();
                    //setup for next call - ensure at least delay every time
                    timer.Interval = delta;
                    timer.Tick += delegate(object sender, EventArgs args)
                    {
                        //clean up
                        timer.Stop();

                        //run next callback
                        this.InternallPollFirmwareStatus(myState);
                    };
                    timer.Start();
                }
            });
        }


        #endregion Framework API methods


        #region helper methods

        /// <summary>
        /// Returns the text of the element at the index. It returns null when the array is null,
        /// the index is past the end or the element is null; with one element, index 1 gives null.
        /// </summary>
        private static string GetResultElementValue(XElement[] resultElements, int elementIndex = 0)
        {
            if (resultElements != null && elementIndex < resultElements.Length)
            {
                var elem = resultElements[elementIndex];
                if (elem != null)
                {
                    return elem.Value;
                }
            }

            return null;
        }


        /// <summary>
        /// A missing or empty attribute, or "0", gives false. Any other text, including "false",
        /// gives true.
        /// </summary>
        private bool ParseBoolAttribute(System.Xml.Linq.XElement element, string attributeName)
        {
            if (element != null)
            {
                var attribute = (string)element.Attribute(attributeName);

                return !string.IsNullOrEmpty(attribute) && (attribute != "0");
            }

            return false;
        }


        /// <summary>
        /// Parses as hexadecimal, so "64" gives 100 and "FFFFFFFF" gives -1. A null element gives
        /// 0, while a missing attribute makes Int32.Parse throw, which ParseCheckFirmwareStatus
        /// catches.
        /// </summary>
        private int ParseIntAttribute(XElement element, string attributeName)
        {
            if (element != null)
            {
                var attribute = (string)element.Attribute(attributeName);

                return Int32.Parse(attribute, System.Globalization.NumberStyles.HexNumber);
            }

            return 0;
        }

        #endregion helper methods
    }
}
