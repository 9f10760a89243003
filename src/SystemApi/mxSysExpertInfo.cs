using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Stores basic  details about an expert running on the server.
    /// </summary>
    public class mxSysExpertInfo
    {
        /// <summary>
        /// Fields are assigned only by the internal constructor and exposed through get-only
        /// properties, so an instance cannot be changed by callers outside this assembly once
        /// built.
        /// </summary>
        private Guid _productId;
        private string _productDisplayName;
        private string _productVersion;
        private string _programmaticName;

        /// <summary>
        /// Arguments are stored as given with no null or format check, so the string properties may
        /// return null or empty values.
        /// </summary>
        internal mxSysExpertInfo(Guid productId, string productDisplayName, string productVersion, string programmaticName)
        {
            _productId = productId;
            _productDisplayName = productDisplayName;
            _productVersion = productVersion;
            _programmaticName = programmaticName;
        }

        /// <summary>
        /// Gets a unique identifier information for the expert.
        /// </summary>
        public Guid ProductId
        {
            get { return _productId; }
        }

        /// <summary>
        /// Gets the user-visible name of the expert.
        /// </summary>
        public string ProductDisplayName
        {
            get { return _productDisplayName; }
        }

        /// <summary>
        /// Gets the version of the expert.
        /// </summary>
        public string ProductVersion
        {
            get { return _productVersion; }
        }

        /// <summary>
        /// Gets the human-readable name of the expert, which is useful for scripting and programmatic
        /// access to experts.
        /// </summary>
        public string ProgrammaticName
        {
            get { return _programmaticName; }
        }
    }
}
