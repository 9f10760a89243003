namespace NationalInstruments.SystemApi
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Security.AccessControl;
    using System.Runtime.InteropServices;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using System.Windows;
    using System.Windows.Threading;
    using System.Reflection.Emit;
    using NationalInstruments.Internal.SystemApi;
    using System.Linq;
    using System.Web;
    using Microsoft.Win32;
    using System.Globalization;

    #region Property Types

    /// <summary>
    /// The base class for system properties exposed by the system api.
    /// </summary>
    public abstract class SysProperty
    {
        /// <summary>
        /// This is the storage in the inherited classes.  We have a base so we can do dictionary lookups.
        /// </summary>
        AttributeType _type;

        public abstract object Value { get; }
        public abstract SysProperty Clone();

        public SysProperty(AttributeType type)
        {
            _type = type;
        }

        public AttributeType Type { get { return _type; } }

        public override string ToString()
        {
            return Value.ToString();
        }

        internal NationalInstruments.Internal.SystemApi.SysProperty ToInternalSysProperty()
        {
            // Relies on AttributeType and the internal PropertyType sharing numeric values, since
            // the cast maps by number.
            return new NationalInstruments.Internal.SystemApi.SysProperty(Value, (NationalInstruments.Internal.SystemApi.PropertyType)this.Type);
        }
    }

    /// <summary>
    /// The template class for Sys Api properties.
    /// </summary>
    /// <typeparam name="T">The wrapped type.</typeparam>
    internal class SysProperty<T> : SysProperty
    {
        protected T _value;

        public SysProperty(T value, AttributeType type) : base(type)
        {
            _value = value;
        }

        public override object Value { get { return TValue; } }

        public T TValue { get { return _value; } }

        public override SysProperty Clone() { return new SysProperty<T>(_value, Type); }
    }

    /// <summary>
    /// The boolean derivitive of sys api properties.
    /// </summary>
    internal class SysPropertyBoolean : SysProperty<bool>
    {
        public SysPropertyBoolean(bool value) : base(value, AttributeType.Bool) { }

        public override string ToString()
        {
            // Written as "0"/"1" so the XML reader, which accepts only "1" as true, reads it back.
            if (_value == false)
                return "0";
            return "1";
        }

        public override SysProperty Clone() { return new SysPropertyBoolean(_value); }
    }

    /// <summary>
    /// The timestamp datetime derivitive of system properties.
    /// </summary>
    internal class SysPropertyTimestamp : SysProperty<DateTime>
    {
        public SysPropertyTimestamp(DateTime value) : base(value, AttributeType.Timestamp) { }

        public override string ToString()
        {
            // Written as four hex words, the form the XML reader parses back for Timestamp
            // properties.
            uint[] ts = SysTimestampHelper.ConvertTimestampUTC(_value);
            return String.Format("{0:X} {1:X} {2:X} {3:X}", ts[0], ts[1], ts[2], ts[3]);
        }

        public override SysProperty Clone() { return new SysPropertyTimestamp(_value); }
    }

    /// <summary>
    /// The integer derivitive of sys api properties.
    /// </summary>
    internal class SysPropertyInteger : SysProperty<Int32>
    {
        public SysPropertyInteger(Int32 value) : base(value, AttributeType.Int) { }

        public override string ToString()
        {
            return _value.ToString("D", CultureInfo.InvariantCulture);
        }

        public override SysProperty Clone() { return new SysPropertyInteger(_value); }
    }

    /// <summary>
    /// The double derivitive of system api properties.
    /// </summary>
    internal class SysPropertyDouble : SysProperty<double>
    {
        public SysPropertyDouble(double value) : base(value, AttributeType.Double) { }

        public override string ToString()
        {
            // "F" keeps two decimals by default, so 1.005 is written as "1.00" or "1.01"; a round
            // trip through this text can lose precision.
            return _value.ToString("F", CultureInfo.InvariantCulture);
        }

        public override SysProperty Clone() { return new SysPropertyDouble(_value); }
    }

    /// <summary>
    /// The event argument for the PropertyChanged event of a SysPropertyBag.
    /// </summary>
    public class SysPropertyEventArgs : System.EventArgs
    {
        public SysPropertyEventArgs(AttributeTagID tag, bool isCopying)
        {
            Tag = tag;
            IsCopying = isCopying;
        }

        /// <summary>
        /// An idenitifier for the changing property.
        /// </summary>
        public AttributeTagID Tag { get; private set; }

        /// <summary>
        /// Indicates whether the sys property is being copied. This is set to true
        /// if SetProperty is being called as a result of a CopyTo.
        /// </summary>
        public bool IsCopying { get; private set; }
    }

    #endregion

    /// <summary>
    /// This is the C# implementation of a System Api property bag.  Any object in the
    /// system details tree will have one of these.  The full .Net3.0 property here is that
    /// the types are a bit loose.  We have used an attribute type enum to carry around the
    /// underlying DataType of the properties of the prop bag to we can make sure somebody
    /// hasn't changed the type of a property on us.
    /// 
    /// I have also added an indexer to the property bag so you can access property values
    /// using the familiar dictionary syntax:
    /// 
    /// class MyClass
    /// {
    ///     public MyClass()
    ///     {
    ///         SysPropertyBag pb = new SysPropertyBag();
    /// 
    ///         pb.SetProperty(AttributeTagID.ItemID, "xyz");
    ///         
    ///         // GetItemID() will return "xyz" here
    ///         string itemId = GetItemID(pb);
    ///     }
    ///     
    ///     public string GetItemID(SysPropertyBag pb)
    ///     {
    ///         return (string)pb[AttributeTagID.ItemID];
    ///     }
    /// }
    /// </summary>
    public class SysPropertyBag
    {
        /// <summary>
        /// This is the storage for the property bag.  A simple dictionary
        /// and a dirty bit for each property.
        /// </summary>
        private Dictionary<AttributeTagID, SysProperty> _properties;
        /// <summary>
        /// A list, so Contains and Remove are linear; callers keep it free of duplicates by
        /// checking Contains before Add.
        /// </summary>
        private ICollection<AttributeTagID> _changedTags;

        public SysPropertyBag()
        {
            _properties = new Dictionary<AttributeTagID, SysProperty>();
            _changedTags = new List<AttributeTagID>();
        }

        /// <summary>
        /// The string form of this will be the xml box of this particular property bag.
        /// </summary>
        /// <param name="xmlString">The XML string to parse.  CANNOT BE NULL.</param>
        /// <returns>The SysPropertyBag created from the given XML snippet.  CANNOT BE NULL.</returns>
        public static SysPropertyBag FromXmlString(string xmlString)
        {
            SysPropertyBag ret = new SysPropertyBag();
            XDocument doc = XDocument.Parse(xmlString);
            // The first node must be the root element; a leading comment or processing instruction
            // makes this cast throw.
            XElement root = (XElement)doc.FirstNode;
            foreach (XElement item in root.Elements("Property"))
            {
                ret.SetProperty(item);
            }
            return ret;
        }

        /// <summary>
        /// This will return a read only enumeration to the user of all of the
        /// tags currently stored in this bag.
        /// </summary>
        public IEnumerable<AttributeTagID> PropertyTags
        {
            get { return _properties.Keys; }
        }

        /// <summary>
        /// Returns True if the property bag has a property corresponding to the
        /// given tag.
        /// </summary>
        /// <param name="tag">The property to check.</param>
        /// <returns>True if the bag contains a property corresponding to the given tag, otherwise False.</returns>
        public bool HasProperty(AttributeTagID tag)
        {
            return _properties.ContainsKey(tag);
        }

        /// <summary>
        /// Returns the type for the requested tag.
        /// </summary>
        public AttributeType GetPropertyType(AttributeTagID tag)
        {
            SysProperty prop = InternalGetSysProperty(tag);
            return prop.Type;
        }

        /// <summary>
        /// This method will remove a property from the property bag.  The property no
        /// longer exists in any sense.
        /// </summary>
        public void DeleteProperty(AttributeTagID tag)
        {
            SysProperty oldValue;
            // TryGetValue leaves oldValue null for a missing tag; the delete events still fire,
            // with a null old value on the internal event.
            _properties.TryGetValue(tag, out oldValue);
            _properties.Remove(tag);
            // Deleting a property also drops its dirty flag, so a later re-add starts clean unless
            // marked.
            _changedTags.Remove(tag);
            OnPropertyDeleted(tag, oldValue);
        }

        /// <summary>
        /// This method will remove all properties from the property bag.
        /// </summary>
        public void DeleteAllProperties()
        {
            _properties.Clear();
            _changedTags.Clear();
            // Only the public event fires here; InternalPropertyDeleted is not raised per
            // property.
            OnAllPropertiesDeleted();
        }

        /// <summary>
        /// This is how you'll interact with the storage of this property bag.
        /// </summary>
        /// <param name="tag">The tag to write to.  The tag is checked for an existing value.</param>
        /// <param name="value">The value to write to the tag.</param>

        public void SetProperty(AttributeTagID tag, bool value)
        {
            SetProperty(tag, value, true);
        }
        public void SetProperty(AttributeTagID tag, bool value, bool markAsChanged)
        {
            ValidateSetProperty(tag, new SysPropertyBoolean(value), false, markAsChanged);
        }
        public void SetProperty(AttributeTagID tag, int value)
        {
            SetProperty(tag, value, true);
        }
        public void SetProperty(AttributeTagID tag, int value, bool markAsChanged)
        {
            ValidateSetProperty(tag, new SysProperty<Int32>(value, AttributeType.Int), false, markAsChanged);
        }
        public void SetProperty(AttributeTagID tag, UInt32 value)
        {
            SetProperty(tag, value, true);
        }
        public void SetProperty(AttributeTagID tag, UInt32 value, bool markAsChanged)
        {
            ValidateSetProperty(tag, new SysProperty<UInt32>(value, AttributeType.UnsignedInt), false, markAsChanged);
        }
        public void SetProperty(AttributeTagID tag, double value)
        {
            SetProperty(tag, value, true);
        }
        public void SetProperty(AttributeTagID tag, double value, bool markAsChanged)
        {
            ValidateSetProperty(tag, new SysProperty<double>(value, AttributeType.Double), false, markAsChanged);
        }

        public void SetProperty(AttributeTagID tag, Guid value)
        {
            SetProperty(tag, value, true);
        }
        public void SetProperty(AttributeTagID tag, Guid value, bool markAsChanged)
        {
            ValidateSetProperty(tag, new SysProperty<Guid>(value, AttributeType.Guid), false, markAsChanged);
        }
        public void SetProperty(AttributeTagID tag, string value)
        {
            SetProperty(tag, value, true);
        }
        public void SetProperty(AttributeTagID tag, string value, bool markAsChanged)
        {
            ValidateSetProperty(tag, new SysProperty<string>(value, AttributeType.UnicodeString), false, markAsChanged);
        }
        public void SetProperty(AttributeTagID tag, DateTime value)
        {
            SetProperty(tag, value, true);
        }
        public void SetProperty(AttributeTagID tag, DateTime value, bool markAsChanged)
        {
            ValidateSetProperty(tag, new SysPropertyTimestamp(value), false, markAsChanged);
        }

        private void ValidateSetProperty(AttributeTagID tag, SysProperty value, bool isCopying, bool markAsChanged)
        {
            SysProperty prop;
            bool foundExisting = _properties.TryGetValue(tag, out prop);

            // If the property exists already, but is the wrong type, then we have a couple options.
            // We can either coerce the value to the prop type, or, we can toss an exception at the 
            // user and tell about the mismatch.  The spec doesn't indicate what we are supposed to
            // do, so I'm just going to raise the exception at the user.  Either we shouldn't be trying
            // to change the type in the first place, or we should throw the potential bad data in
            // along with the exception so the user can possibly recover.

            if (foundExisting && (prop.Type != value.Type))
            {
                throw new SysApiPropertyMismatchException(tag, prop.Type, value.Type);
            }
            else if (foundExisting)
            {
                bool stateChanged = false;

                // Uses Equals on the boxed values, so a value equal to the stored one keeps the
                // old instance and raises no change event unless the dirty state moves.
                if (!object.Equals(prop.Value, value.Value))
                {
                    _properties[tag] = value;
                    stateChanged = true;
                }

                // The dirty flag follows markAsChanged in both directions: setting an equal value
                // with markAsChanged false still clears the flag and raises PropertyChanged.
                if (!_changedTags.Contains(tag) && markAsChanged)
                {
                    _changedTags.Add(tag);
                    stateChanged = true;
                }
                else if (_changedTags.Contains(tag) && !markAsChanged)
                {
                    _changedTags.Remove(tag);
                    stateChanged = true;
                }

                if (stateChanged)
                {
                    // prop is the value before the update; OnPropertyChanged reads the new value
                    // back from the dictionary for the internal event.
                    OnPropertyChanged(tag, prop, isCopying);
                }
            }
            else
            {
                // A newly added property always raises PropertyAdded, whether or not it is marked
                // as changed.
                _properties.Add(tag, value);
                if (!_changedTags.Contains(tag) && markAsChanged)
                {
                    _changedTags.Add(tag);
                }

                OnPropertyAdded(tag, isCopying);
            }
        }

        /// <summary>
        /// This is the main interface to getting a value from the property
        /// bag.  It is in template form so youwill get back the appropriate
        /// typed object from the get call.
        /// </summary>
        /// <typeparam name="T">The type of the object returned.</typeparam>
        /// <param name="tag">The AttributeTagId to look up in the property bag.</param>
        /// <returns>The object contained in the property bag.  This has the type as given in the generic parameter of the call.</returns>
        public T GetProperty<T>(AttributeTagID tag)
        {
            SysProperty prop = InternalGetSysProperty(tag);
            Object retval = prop.Value;

            // The stored type must be assignable to T, so asking for object works but asking for
            // long on an int property throws instead of converting.
            if (!typeof(T).IsAssignableFrom(retval.GetType()))
            {
                throw new SysApiPropertyMismatchException(tag, prop.Type);
            }

            return (T)retval;
        }

        /// <summary>
        /// This method gets a property if the bag contains it, otherwise returns a defaults.
        /// This method can be used in place of if HasProperty -> call bag.GetProperty else call
        /// GetDefault.
        /// </summary>
        /// <typeparam name="T">The type of the object returned.</typeparam>
        /// <param name="tag">The AttributeTagId to look up in the property bag.</param>
        /// <returns>The object contained in the property bag.  This has the type as given in the generic parameter of the call.</returns>
        public T GetPropertyOrDefault<T>(AttributeTagID tag, T defaultValue)
        {
            // A present property of the wrong type still throws; the default covers only a missing
            // tag.
            if (HasProperty(tag))
            {
                return GetProperty<T>(tag);
            }

            return defaultValue;
        }

        /// <summary>
        /// This indexing convention just wraps the property getter.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>The property requested.</returns>
        internal SysProperty InternalGetSysProperty(AttributeTagID tag)
        {
            SysProperty value;
            if (!_properties.TryGetValue(tag, out value))
            {
                throw new SysApiPropertyDoesNotExistException(tag);
            }
            return value;
        }

        /// <summary>
        /// This indexer allows dictionary syntax to retrieve a value from
        /// the property bag.  It is untyped so inheritors are responsible for
        /// making sure they cast it correctly.
        /// </summary>
        /// <param name="key">The AttributeTagId to look up in the property bag.</param>
        /// <returns>The object from the property bag.</returns>
        public object this[AttributeTagID key]
        {
            get { return InternalGetSysProperty(key).Value; }
        }

        /// <summary>
        /// This will return whether the particular tag has been modified since the
        /// last call to SetPropertyChanged or some other bag's CopyTo.  This allows
        /// users of the property bag to know when specific properties have changed.
        /// </summary>
        /// <param name="tag">The tag to retrieve dirty state on.</param>
        /// <returns>Whether the given tag is dirty.</returns>
        public bool IsPropertyChanged(AttributeTagID tag)
        {
            return _changedTags.Contains(tag);
        }

        /// <summary>
        /// This will mark the given tag as dirty.
        /// </summary>
        /// <param name="tag">The tag to modify dirty state on.</param>
        public void SetPropertyChanged(AttributeTagID tag)
        {
            SetPropertyChanged(tag, true);
        }

        /// <summary>
        /// This will mark the given tag's dirty state.
        /// </summary>
        /// <param name="tag">The tag to mark as dirty.</param>
        /// <remarks>Passing False for the second parameter will remove the tag
        /// from the set of changed tags in this property bag; it has no effect
        /// on the other property bag(s) where the propery tag may also exist.</remarks>
        public void SetPropertyChanged(AttributeTagID tag, bool changed)
        {
            bool alreadyChanged = _changedTags.Contains(tag);

            // do something only if needed
            if (alreadyChanged && changed == false)
            {
                _changedTags.Remove(tag);
            }
            else if (!alreadyChanged && changed != false)
            {
                _changedTags.Add(tag);
            }
        }

        /// <summary>
        /// This only clears tags from just this property bag, the changed state from
        /// other property bags this property bag has been copied to will not be 
        /// changed.
        /// </summary>
        public void ClearChangedTags()
        {
            _changedTags.Clear();
        }

        /// <summary>
        /// This will return a list of tags that have been changed in this bag.  This list
        /// will contain all property tags since the last call to either SetPropertyChanged(tag, False) 
        /// or a CopyTo function call that intersects this bag.
        /// </summary>
        public IEnumerable<AttributeTagID> ChangedTags
        {
            get { return _changedTags; }
        }

        /// <summary>
        /// This will create a new property bag that is an exact copy of this one, with
        /// no modified tags.
        /// </summary>
        /// <returns>The new property bag that is an exact copy of this one.</returns>
        public SysPropertyBag Clone()
        {
            SysPropertyBag newBag = new SysPropertyBag();

            this.CopyTo(newBag, true);

            // After a clone, there are no changed tags
            newBag.ClearChangedTags();
            return newBag;
        }

        /// <summary>
        /// This will copy the tags from this property bag into the given bag.
        /// </summary>
        /// <param name="bag">The bag to replace data in.</param>
        /// <returns>True if the set property succeeded with all tags, otherwise False.</returns>
        /// <remarks>This method is exactly equivalent to calling CopyTo(bag, true)</remarks>
        public bool CopyTo(SysPropertyBag bag)
        {
            return CopyTo(bag, true);
        }

        public bool CopyTo(SysPropertyBag bag, bool force, params AttributeTagID[] tags)
        {
            ICollection<AttributeTagID> copyTags;

            // Empty tags parameter or no tags passed means copy all properties
            if (tags.Length == 0)
            {
                // The key collection is live, so ValidateSetProperty must not add or remove keys
                // in this bag while it is walked; copying a bag into itself only reassigns
                // existing keys.
                copyTags = (ICollection<AttributeTagID>)_properties.Keys;
            }
            else
            {
                copyTags = new List<AttributeTagID>();
                
                // Need to check all property tags passed in and only use
                // properties that exist here
                foreach (AttributeTagID tag in tags)
                {
                    if (HasProperty(tag))
                    {
                        copyTags.Add(tag);
                    }
                }
            }

            // Put the tags into the output.  This could actually be changed
            // to a list of defines from the input list so we could get all tags
            // from either bag.  For now, we just put them in the target.
            foreach (AttributeTagID tag in copyTags)
            {
                // Just copy tags that are not already set if forcing isn't
                // specified, otherwise just force the tags into the given
                // bag.
                if (force || !bag._changedTags.Contains(tag))
                {
                    // The target's dirty flag takes the source's: a clean source property clears a
                    // dirty flag on the target when forced.
                    bool isCopyTagChanged = _changedTags.Contains(tag);
                    // Each value is cloned so the two bags never share a SysProperty instance.
                    bag.ValidateSetProperty(tag, _properties[tag].Clone(), true, isCopyTagChanged);
                }
            }

            // Always returns true; a type mismatch throws instead of returning false.
            return true;
        }

        internal AttributeTagID SetProperty(XElement propertyNode)
        {
            // Tag and type attributes are hexadecimal text; a missing attribute or bad hex throws
            // here, before the try below, so it is not swallowed.
            AttributeTagID tag = (AttributeTagID)Convert.ToInt32(propertyNode.Attribute("tag").Value, 16);
            AttributeType type = (AttributeType)Convert.ToInt32(propertyNode.Attribute("type").Value, 16);
            string value = propertyNode.Value;

            try
            {
                switch (type)
                {
                    case AttributeType.Bool:
                        {
                            // Only "1" after trimming reads as true; "true", "0", "yes" or empty
                            // text all give false.
                            bool save = (value.Trim() == "1");
                            SetProperty(tag, save, false);
                        }
                        break;

                    case AttributeType.Int:
                        SetProperty(tag, Convert.ToInt32(value, CultureInfo.InvariantCulture), false);
                        break;
                    case AttributeType.UnsignedInt:
                        SetProperty(tag, Convert.ToUInt32(value, CultureInfo.InvariantCulture), false);
                        break;
                    case AttributeType.Double:
                        SetProperty(tag, Convert.ToDouble(value, CultureInfo.InvariantCulture), false);
                        break;

                    case AttributeType.Guid:
                        SetProperty(tag, new Guid(value), false);
                        break;

                    case AttributeType.UnicodeString:
                        SetProperty(tag, value, false);
                        break;

                    case AttributeType.Timestamp:
                        {
                            // Timestamp text holds four space-separated hex words, the same form
                            // SysPropertyTimestamp.ToString writes; fewer than four parts throws
                            // IndexOutOfRangeException.
                            string[] parts = value.Split(' ');
                            DateTime dt = SysTimestampHelper.ConvertTimestampUTC(uint.Parse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture), 	
                            	uint.Parse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture), uint.Parse(parts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture), 
                            	uint.Parse(parts[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            SetProperty(tag, dt, false);
                        }
                        break;

                    default:
                        // Any type code not listed above throws, and this is not swallowed by the
                        // FormatException catch.
                        throw new SysApiException(mxSysErrorCode.E_SYSAPI_UNEXPECTED);
                }
            }
            catch (FormatException)
            {
                // The value was not loaded, so no tag is returned for it.
                return AttributeTagID.None;
            }
            return tag;
        }

        /// <summary>
        /// This will replace the host name with the empty host name and return the new uri.  This is used
        /// basically just for item URI but who knows what we'll have to change down the road.
        /// </summary>
        /// <param name="host"></param>
        internal void FixUri(string host)
        {
            // Throws if ItemURI is missing or not a string.
            string value = GetProperty<string>(AttributeTagID.ItemURI);

            // Stored without marking it changed, so rewriting the host does not make the property
            // dirty.
            SetProperty(AttributeTagID.ItemURI, SysUri.ChangeHost(value, host), false);
        }

        #region Property changed events

        /// <summary>
        /// This event fires when a sysprop value is changed.
        /// </summary>
        public event EventHandler<SysPropertyEventArgs> PropertyChanged;

        /// <summary>
        /// This event fires when a sysprop is added.
        /// </summary>
        public event EventHandler<SysPropertyEventArgs> PropertyAdded;

        /// <summary>
        /// This event fires when a sysprop is removed.
        /// </summary>
        public event EventHandler<SysPropertyEventArgs> PropertyDeleted;

        /// <summary>
        /// This event fires when all sysprops are removed.
        /// </summary>
        public event EventHandler AllPropertiesDeleted;

        internal event EventHandler<PropertyEventArgs> InternalPropertyChanged;
        internal event EventHandler<PropertyEventArgs> InternalPropertyAdded;
        internal event EventHandler<PropertyEventArgs> InternalPropertyDeleted;

        protected void OnPropertyChanged(AttributeTagID tag, SysProperty oldValue, bool isCopying)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new SysPropertyEventArgs(tag, isCopying));
            }

            if (InternalPropertyChanged != null)
            {
                SysProperty newValue = this.InternalGetSysProperty(tag);
                InternalPropertyChanged(this, new PropertyEventArgs(
                    (NationalInstruments.Internal.SystemApi.AttributeTag)tag,
                    oldValue.ToInternalSysProperty(),
                    newValue.ToInternalSysProperty()));
            }
        }

        protected void OnPropertyAdded(AttributeTagID tag, bool isCopying)
        {
            if (PropertyAdded != null)
            {
                PropertyAdded(this, new SysPropertyEventArgs(tag, isCopying));
            }

            if (InternalPropertyAdded != null)
            {
                SysProperty newValue = this.InternalGetSysProperty(tag);
                InternalPropertyAdded(this, new PropertyEventArgs(
                    (NationalInstruments.Internal.SystemApi.AttributeTag)tag,
                    null,
                    newValue.ToInternalSysProperty()));
            }
        }

        protected void OnPropertyDeleted(AttributeTagID tag, SysProperty oldValue)
        {
            if (PropertyDeleted != null)
            {
                PropertyDeleted(this, new SysPropertyEventArgs(tag, false));
            }

            if (InternalPropertyDeleted != null)
            {
                InternalPropertyDeleted(this, new PropertyEventArgs(
                    (NationalInstruments.Internal.SystemApi.AttributeTag)tag,
                    oldValue != null ? oldValue.ToInternalSysProperty() : null,
                    null));
            }
        }

        protected void OnAllPropertiesDeleted()
        {
            if (AllPropertiesDeleted != null)
            {
                AllPropertiesDeleted(this, new System.EventArgs());
            }         
        }

        #endregion
    }

    #region UriClass

    internal class SysUri
    {
        string _scheme;
        string _host;
        int    _port;
        string[] _plugins;
        string[] _items;

        //This is a very hacky and limited Uri parser.  This is not a proper implementation at all.  It is sufficient for the services that are written in here.
        public SysUri(string uri, bool allowConfigQueries)
        {
            string[] sections = uri.Split('/');

            // More than five sections, including any trailing slash after the items, is rejected.
            if (sections.Length > 5)
            {
                throw new System.UriFormatException("Uri contains too many sections");
            }

            if (sections.Length > 4)
            {
                if (allowConfigQueries)
                {
                    _items = sections[4].Split(',');
                }
                else
                {
                    throw new System.UriFormatException("Uri should not contain items");
                }
            }

            if (sections.Length > 3)
            {
                _plugins = sections[3].Split(',');
            }

            if (sections.Length > 2)
            {

                // An empty first section, as in "//host/..", gives an empty scheme rather than an
                // error.
                if (String.IsNullOrEmpty(sections[0]))
                {
                    _scheme = "";
                }
                else if (sections[0] == "http:")
                {
                    _scheme = "http";
                }
                else if (sections[0] == "https:")
                {
                    _scheme = "https";
                }
                else
                {
                    throw new System.UriFormatException("Uri does not contain a valid scheme");
                }

                // The second section must be empty, which enforces the "//" after the scheme.
                if (!String.IsNullOrEmpty(sections[1]))
                {
                    throw new System.UriFormatException("Uri has an invalid format");
                }

                string[] hostParts = sections[2].Split(':');

                // A missing host, or more than one colon, as in a bare IPv6 address, is rejected.
                if (hostParts.Length > 2 || String.IsNullOrEmpty(hostParts[0]))
                {
                    throw new System.UriFormatException("Uri does not contain a host name");
                }

                _host = hostParts[0];
                // -1 means no port was given; otherwise the value is 0 to 65535 from the UInt16
                // conversion.
                _port = -1;

                if (hostParts.Length == 2)
                {
                    try
                    {
                        _port = Convert.ToUInt16(hostParts[1]);
                    }
                    catch (FormatException)
                    {
                        throw new System.UriFormatException("Uri does not contain a valid port");
                    }
                    catch (OverflowException)
                    {
                        throw new System.UriFormatException("Uri does not contain a valid port");
                    }
                }
            }
            else
            {
                throw new System.UriFormatException("Uri does not contain a host name");
            }
        }

        public string Scheme { get { return _scheme; } }

        public string Host { get { return _host; } }

        public int Port { get { return _port; } }

        public string[] Plugins { get { return _plugins; } }

        public string[] Items { get { return _items; } }

        public static string ChangeHost(string uri, string host)
        {
            // A null or empty host leaves the URI unchanged.
            if (String.IsNullOrEmpty(host))
            {
                return uri;
            }

            if (host.Contains("//"))
            {
                // Only "//localhost/" followed by a slash is matched; "//localhost:8080/" or
                // another case is not replaced.
                return uri.Replace("//localhost/", host + "/");
            }

            return uri.Replace("//localhost/", "//" + host + "/");
        }
    }

    #endregion UriClass
}
