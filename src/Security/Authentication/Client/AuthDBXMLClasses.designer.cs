namespace NationalInstruments.Security.Authentication.Client
{
    using System.ComponentModel;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class Principal : INotifyPropertyChanged
    {
        private string nameField;
        private int idField;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                if ((this.nameField != value))
                {
                    this.nameField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        /// <remarks/>
        public int ID {
            get {
                return this.idField;
            }
            set {
                if ((this.idField != value))
                {
                    this.idField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("ID"));
                }
            }
        }

        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if ((handler != null))
            {
                handler(sender, e);
            }
        }

        public Principal() {
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public partial class Group : Principal
    {
        private UserStringSequence usersField;
        private PermissionStringSequence permissionsField;

        /// <remarks/>
        public UserStringSequence Users {
            get {
                return this.usersField;
            }
            set {
                if ((object.ReferenceEquals(this.usersField, value) != true))
                {
                    this.usersField = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("Users"));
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

        public Group() {
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public partial class Group3 : Group
    {
        public Group3() {
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false, ElementName="Groups")]
    public partial class GroupCollection {

        private Group[] groupField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Group")]
        public Group[] Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
            }
        }

        public GroupCollection() {
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false, ElementName="Groups3")]
    public partial class GroupCollection3 {

        private Group3[] group3Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Group3")]
        public Group3[] Group3 {
            get {
                return this.group3Field;
            }
            set {
                this.group3Field = value;
            }
        }

        public GroupCollection3() {
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public partial class AuthDB {

        /// <remarks/>
        public PermissionCollection Permissions { get; set; }

        /// <remarks/>
        public UserCollection Users { get; set; }

        /// <remarks/>
        public GroupCollection Groups { get; set; }

        public AuthDB() {
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public partial class AuthDB2 {

        /// <remarks/>
        public PermissionCollection2 Permissions2 { get; set; }

        /// <remarks/>
        public UserCollection3 Users3 { get; set; }

        /// <remarks/>
        public GroupCollection3 Groups3 { get; set; }

        public AuthDB2() {
        }
    }
}
