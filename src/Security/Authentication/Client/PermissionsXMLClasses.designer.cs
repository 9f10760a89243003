namespace NationalInstruments.Security.Authentication.Client
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public partial class Permission : Principal
    {
        
        public Permission() 
        {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public partial class Permission2 : Permission
    {
        private string commentsField;
        
        public string Comments {
            get {
                return this.commentsField;
            }
            set {
                if ((value != this.commentsField)) {
                    this.commentsField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("Comments"));
                }
            }
        }
        
        public Permission2() 
        {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false, ElementName="Permissions")]
    public partial class PermissionCollection {
        
        private Permission[] permissionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Permission")]
        public Permission[] Permission {
            get {
                return this.permissionField;
            }
            set {
                this.permissionField = value;
            }
        }
        
        public PermissionCollection() {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false, ElementName="Permissions2")]
    public partial class PermissionCollection2 {

        private Permission2[] permission2Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Permission2")]
        public Permission2[] Permission2 {
            get {
                return this.permission2Field;
            }
            set {
                this.permission2Field = value;
            }
        }

        public PermissionCollection2() {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false, ElementName="Permissions")]
    public partial class PermissionStringSequence {
        
        private System.Collections.Generic.List<string> permissionField = new System.Collections.Generic.List<string>();
        
        [System.Xml.Serialization.XmlElementAttribute("Permission")]
        public string[] _Permission
        {
            get
            {
                return this.permissionField.ToArray();
            }
            set 
            {
                this.permissionField.Clear();
                if (value != null) this.permissionField.AddRange(value);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Collections.Generic.List<string> Permission {
            get {
                return this.permissionField;
            }
            set {
                this.permissionField.Clear();
                if(value != null) this.permissionField.AddRange(value);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public partial class User : Principal
    {
        private string passwordHashField;
        private PermissionStringSequence permissionsField;
        private string commentsField;
        private long lastChangedField;

        public string PasswordHash {
            get {
                return this.passwordHashField;
            }
            set {
                if ((this.passwordHashField != value))
                {
                    this.passwordHashField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("PasswordHash"));
                }
            }
        }
        
        /// <remarks/>
        public PermissionStringSequence Permissions {
            get {
                return this.permissionsField;
            }
            set {
                if ((object.ReferenceEquals(this.permissionsField, value) != true))
                {
                    this.permissionsField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("Permissions"));
                }
            }
        }
        
        /// <remarks/>
        public string Comments {
            get {
                return this.commentsField;
            }
            set {
                if ((this.commentsField != value))
                {
                    this.commentsField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("Comments"));
                }
            }
        }
        
        /// <remarks/>
        public long LastChanged {
            get {
                return this.lastChangedField;
            }
            set {
                if ((this.lastChangedField != value))
                {
                    this.lastChangedField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("LastChanged"));
                }
            }
        }
        
        public User() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public partial class User3 : User
    {
        private uint unixUidField;
        private string unixHomeDirField;
        private string unixShellField;
        private string digestAuthHashField;


        /// <remarks/>
        public uint UnixUid {
            get {
                return this.unixUidField;
            }
            set {
                if ((this.unixUidField != value))
                {
                    this.unixUidField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("UnixUid"));
                }
            }
        }
        
        /// <remarks/>
        public string UnixHomeDir {
            get {
                return this.unixHomeDirField;
            }
            set {
                if ((this.unixHomeDirField != value))
                {
                    this.unixHomeDirField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("UnixHomeDir"));
                }
            }
        }
        
        /// <remarks/>
        public string UnixShell {
            get {
                return this.unixShellField;
            }
            set {
                if ((this.unixShellField != value))
                {
                    this.unixShellField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("UnixShell"));
                }
            }
        }

        public string DigestAuthHash {
            get {
                return this.digestAuthHashField;
            }
            set {
                if ((this.digestAuthHashField != value))
                {
                    this.digestAuthHashField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("DigestAuthHash"));
                }
            }
        }
        
        public User3() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false, ElementName="Users")]
    public partial class UserCollection {
        
        private User[] userField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("User")]
        public User[] User {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
        
        public UserCollection() {
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false, ElementName="Users3")]
    public partial class UserCollection3 {

        private User3[] user3Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("User3")]
        public User3[] User3 {
            get {
                return this.user3Field;
            }
            set {
                this.user3Field = value;
            }
        }
        
        public UserCollection3() {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false, ElementName="Users")]
    public partial class UserStringSequence {
        
        private System.Collections.Generic.List<string> userField = new System.Collections.Generic.List<string>();
        
        [System.Xml.Serialization.XmlElementAttribute("User")]
        public string[] _User
        {
            get
            {
                return this.userField.ToArray();
            }
            set 
            {
                this.userField.Clear();
                if (value != null) this.userField.AddRange(value);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Collections.Generic.List<string> User {
            get {
                return this.userField;
            }
            set {
                this.userField.Clear();
                if(value != null) this.userField.AddRange(value);
            }
        }
    }
}
