namespace NationalInstruments.Security.Authentication.Client
{
    using System;
    
    
    public class GetUserCompletedEventArgs : OpCompletedEventArgs<User>
    {
        public User User
        {
            get
            {
                if (this.Data != null)
                {
                    return this.Data;
                }
                else
                {
                    return null;
                }
            }
        }

        public GetUserCompletedEventArgs(User u, System.Net.HttpStatusCode code, object userState):
            base(code, userState)
        {
            Data = u;
        }
    }
    
    public class GetUser3CompletedEventArgs : GetUserCompletedEventArgs
    {
        public User3 User
        {
            get
            {
                if (this.Data != null)
                {
                    return this.Data as User3;
                }
                else
                {
                    return null;
                }
            }
        }
        
        public GetUser3CompletedEventArgs(User3 u, System.Net.HttpStatusCode code, object userState) :
            base(u, code, userState)
        {
            Data = u;
        }
    }
    
    public class GetUsersCompletedEventArgs : OpCompletedEventArgs<UserCollection>
    {

        public User[] Users
        {
            get
            {
                if (this.Data != null)
                {
                    return this.Data.User;
                }
                else
                {
                    return null;
                }
            }
        }

        public GetUsersCompletedEventArgs(UserCollection users, System.Net.HttpStatusCode code, object userState):
            base(code, userState)
        {
            Data = users;
        }
    }

    public class GetGroupsCompletedEventArgs : OpCompletedEventArgs<GroupCollection>
    {
        public Group[] Groups
        {
            get
            {
                if (this.Data != null)
                {
                    return this.Data.Group;
                }
                else
                {
                    return null;
                }
            }
        }

        public GetGroupsCompletedEventArgs(GroupCollection groups, System.Net.HttpStatusCode code, object userState) :
            base(code, userState)
        {
            Data = groups;
        }
    }

    public class GetPermissionsCompletedEventArgs : OpCompletedEventArgs<PermissionCollection>
    {
        public Permission[] Permissions
        {
            get
            {
                if (this.Data != null)
                {
                    return this.Data.Permission;
                }
                else
                {
                    return null;
                }
            }
        }

        public GetPermissionsCompletedEventArgs() :
            base(System.Net.HttpStatusCode.OK, null)
        {
        }

        public GetPermissionsCompletedEventArgs(PermissionCollection perms, System.Net.HttpStatusCode code, object userState) :
            base(code, userState)
        {
            Data = perms;
        }
    }

    public class GetAuthDBCompletedEventArgs : OpCompletedEventArgs<AuthDB>
    {
        private PermissionCollection _Permissions;
        private UserCollection _Users;
        private GroupCollection _Groups;

        public Permission[] Permissions
        {
            get
            {
                return _Permissions == null ? null : _Permissions.Permission;
            }
        }

        public User[] Users
        {
            get
            {
                return _Users == null ? null : _Users.User;
            }
        }

        public Group[] Groups
        {
            get
            {
                return _Groups == null ? null : _Groups.Group;
            }
        }

        public GetAuthDBCompletedEventArgs(AuthDB db, System.Net.HttpStatusCode code, object userState) :
            base(code, userState)
        {
            if (db != null)
            {
                _Permissions = db.Permissions;
                _Users = db.Users;
                _Groups = db.Groups;
            }
            this.Code = code;
        }
    }
    
    public class SetAuthDBCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        public SetAuthDBCompletedEventArgs(System.Exception e, System.Net.HttpStatusCode code, object userState) :
            base(e, false, userState)
        {
            this.Code = code;
        }

        public System.Net.HttpStatusCode Code { get; private set; }
    }

    public class SetAuthDB2CompletedEventArgs : SetAuthDBCompletedEventArgs
    {
        public SetAuthDB2CompletedEventArgs(System.Exception e, System.Net.HttpStatusCode code, object userState) :
            base(e, code, userState)
        {
        }
    }
    
    public class SetUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        public string Username { get; private set; }
        public SetUserCompletedEventArgs(System.Net.WebException e, System.Net.HttpStatusCode code, string username, object userState) :
            base(e, false, userState)
        {
            this.Username = username;
            this.Code = code;
        }

        public System.Net.HttpStatusCode Code { get; private set; }
    }
    
    public class SetUser3CompletedEventArgs : SetUserCompletedEventArgs
    {
        public SetUser3CompletedEventArgs(System.Net.WebException e, System.Net.HttpStatusCode code, string username, object userState) :
            base(e, code, username, userState)
        {
        }
    }
    
    public class GetUserGroupsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        public string Username { get; private set; }
        public GetUserGroupsCompletedEventArgs(System.Exception e, System.Net.HttpStatusCode code, string username, Group[] groups, object userState) :
            base(e, false, userState)
        {
            this.Username = username;
            this.Code = code;
            this.Groups = groups;
        }

        public System.Net.HttpStatusCode Code { get; private set; }
        public Group[] Groups { get; private set; }
    }
    
    public class GetAuthDB2CompletedEventArgs : OpCompletedEventArgs<AuthDB>
    {
        private PermissionCollection2 _Permissions;
        private UserCollection3 _Users;
        private GroupCollection3 _Groups;

        public Permission2[] Permissions
        {
            get
            {
                return _Permissions == null ? null : _Permissions.Permission2;
            }
        }

        public User3[] Users
        {
            get
            {
                return _Users == null ? null : _Users.User3;
            }
        }

        public Group3[] Groups
        {
            get
            {
                return _Groups == null ? null : _Groups.Group3;
            }
        }

        public GetAuthDB2CompletedEventArgs(AuthDB2 db, System.Net.HttpStatusCode code, object userState) :
            base(code, userState)
        {
            if (db != null)
            {
                _Permissions = db.Permissions2;
                _Users = db.Users3;
                _Groups = db.Groups3;
            }
            this.Code = code;
        }
    }
}
