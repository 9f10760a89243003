/*
 * Holds two permission arrays, the set before a change and after it, kept as passed in and not
 * reassignable from outside.
 */
using System;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>
    /// The permissions held before and after a change.
    /// </summary>
    public class PermissionsChangedEventArgs : EventArgs
    {
        public PermissionsChangedEventArgs(Permission[] oldPermissions, Permission[] newPermissions)
        {
            OldPermissions = oldPermissions;
            NewPermissions = newPermissions;
        }

        public Permission[] OldPermissions { get; private set; }

        public Permission[] NewPermissions { get; private set; }
    }
}
