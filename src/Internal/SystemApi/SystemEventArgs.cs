using System;

namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>
    /// Provides data to events that concern a set of system items.
    /// </summary>
    public class SystemEventArgs : EventArgs
    {
        private string[] _itemUris;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemEventArgs"/> class.
        /// </summary>
        /// <param name="itemUris">The URIs of the items the event concerns.</param>
        public SystemEventArgs(string[] itemUris)
        {
            // The array is stored and returned by reference, so changes made to it by the creator
            // or by handlers are seen by everyone holding it.
            _itemUris = itemUris;
        }

        /// <summary>
        /// Gets the URIs of the items the event concerns.
        /// </summary>
        public string[] ItemUris
        {
            get { return _itemUris; }
        }
    }
}
