using System;
using System.Collections.Generic;
using System.Linq;
using SysPropertyBag = NationalInstruments.SystemApi.SysPropertyBag;
using AttributeTagID = NationalInstruments.SystemApi.AttributeTagID;
using SysApiPropertyDoesNotExistException = NationalInstruments.SystemApi.SysApiPropertyDoesNotExistException;

namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>
    /// Wraps a SysPropertyBag and exposes it by AttributeTag, converting property values and errors
    /// to the internal types.
    /// </summary>
    public sealed class PropertyBag
    {
        /// <summary>
        /// Represents the system API property bag wrapped by this instance.
        /// </summary>
        SysPropertyBag _bag;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyBag"/> class.
        /// </summary>
        public PropertyBag()
        {
            _bag = new SysPropertyBag();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyBag"/> class with the
        /// specified system API property bag.
        /// </summary>
        /// <param name="bag">The system API property bag with which to initialize this
        /// instance.</param>
        public PropertyBag(SysPropertyBag bag)
        {
            // The given bag is wrapped, not copied, so changes made through either object show in
            // both.
            _bag = bag;
        }

        /// <summary>
        /// Provides access to the system API property bag wrapped by this instance.
        /// </summary>
        public SysPropertyBag ToSysPropertyBag()
        {
            return _bag;
        }

        /// <summary>
        /// Gets or sets the property with the specified tag ID.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to get or set.</param>
        /// <returns>The property with the tag ID.</returns>
        public SysProperty this[AttributeTag tagID]
        {
            get { return GetProperty(tagID); }
            set { SetProperty(tagID, value); }
        }

        /// <summary>
        /// Checks whether the property bag contains a property with the specified
        /// tag ID.
        /// </summary>
        /// <param name="tagID">The tag ID of the property for which to check the
        /// property bag.</param>
        /// <returns>
        /// true if the property bag contains a property with the specified tag
        /// ID; otherwise, false.
        /// </returns>
        public bool ContainsProperty(AttributeTag tagID)
        {
            return _bag.HasProperty((AttributeTagID)tagID);
        }

        /// <summary>
        /// Gets the property with the specified tag ID.
        /// Throws a PropertyNotExistException if the property does not exist.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to get.</param>
        /// <returns>The property with the tag ID.</returns>
        public SysProperty GetProperty(AttributeTag tagID)
        {
            try
            {
                // A missing tag is turned into PropertyNotExistException carrying the tag, so
                // callers see which property was absent.
                return _bag.InternalGetSysProperty((AttributeTagID)tagID).ToInternalSysProperty();
            }
            catch (SysApiPropertyDoesNotExistException)
            {
                throw new PropertyNotExistException(tagID);
            }
        }

        /// <summary>
        /// Gets the property with the specified tag ID or returns a property containing
        /// the default value if it does not exist.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to get.</param>
        /// <param name="defValue">The value to be returned if the property does not exist,
        /// if the property is set to a default value, if the property is set to null,
        /// or if the property is modified in some way by the service.</param>
        /// <returns>The property with the tag ID.</returns>
        public SysProperty GetPropertyOrDefault(AttributeTag tagID, bool defValue)
        {
            try
            {
                return _bag.InternalGetSysProperty((AttributeTagID)tagID).ToInternalSysProperty();
            }
            catch (SysApiPropertyDoesNotExistException)
            {
                // The default is only used when the property is absent; a stored value of some
                // other type is returned as it is, not changed to the type of defValue.
                return new SysProperty(defValue);
            }
        }

        /// <summary>
        /// Gets the property with the specified tag ID or returns a property containing
        /// the default value if it does not exist.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to get.</param>
        /// <param name="defValue">The value to be returned if the property does not exist,
        /// if the property is set to a default value, if the property is set to null,
        /// or if the property is modified in some way by the service.</param>
        /// <returns>The property with the tag ID.</returns>
        public SysProperty GetPropertyOrDefault(AttributeTag tagID, int defValue)
        {
            try
            {
                return _bag.InternalGetSysProperty((AttributeTagID)tagID).ToInternalSysProperty();
            }
            catch (SysApiPropertyDoesNotExistException)
            {
                return new SysProperty(defValue);
            }
        }

        /// <summary>
        /// Gets the property with the specified tag ID or returns a property containing
        /// the default value if it does not exist.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to get.</param>
        /// <param name="defValue">The value to be returned if the property does not exist,
        /// if the property is set to a default value, if the property is set to null,
        /// or if the property is modified in some way by the service.</param>
        /// <returns>The property with the tag ID.</returns>
        public SysProperty GetPropertyOrDefault(AttributeTag tagID, uint defValue)
        {
            try
            {
                return _bag.InternalGetSysProperty((AttributeTagID)tagID).ToInternalSysProperty();
            }
            catch (SysApiPropertyDoesNotExistException)
            {
                return new SysProperty(defValue);
            }
        }

        /// <summary>
        /// Gets the property with the specified tag ID or returns a property containing
        /// the default value if it does not exist.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to get.</param>
        /// <param name="defValue">The value to be returned if the property does not exist,
        /// if the property is set to a default value, if the property is set to null,
        /// or if the property is modified in some way by the service.</param>
        /// <returns>The property with the tag ID.</returns>
        public SysProperty GetPropertyOrDefault(AttributeTag tagID, double defValue)
        {
            try
            {
                return _bag.InternalGetSysProperty((AttributeTagID)tagID).ToInternalSysProperty();
            }
            catch (SysApiPropertyDoesNotExistException)
            {
                return new SysProperty(defValue);
            }
        }

        /// <summary>
        /// Gets the property with the specified tag ID or returns a property containing
        /// the default value if it does not exist.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to get.</param>
        /// <param name="defValue">The value to be returned if the property does not exist,
        /// if the property is set to a default value, if the property is set to null,
        /// or if the property is modified in some way by the service.</param>
        /// <returns>The property with the tag ID.</returns>
        public SysProperty GetPropertyOrDefault(AttributeTag tagID, string defValue)
        {
            try
            {
                return _bag.InternalGetSysProperty(
                    (AttributeTagID)tagID).ToInternalSysProperty();
            }
            catch (SysApiPropertyDoesNotExistException)
            {
                return new SysProperty(defValue);
            }
        }

        /// <summary>
        /// Gets the property with the specified tag ID or returns a property containing
        /// the default value if it does not exist.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to get.</param>
        /// <param name="defValue">The value to be returned if the property does not exist,
        /// if the property is set to a default value, if the property is set to null,
        /// or if the property is modified in some way by the service.</param>
        /// <returns>The property with the tag ID.</returns>
        public SysProperty GetPropertyOrDefault(AttributeTag tagID, DateTime defValue)
        {
            try
            {
                return _bag.InternalGetSysProperty(
                    (AttributeTagID)tagID).ToInternalSysProperty();
            }
            catch (SysApiPropertyDoesNotExistException)
            {
                return new SysProperty(defValue);
            }
        }

        /// <summary>
        /// Sets the property with the specified tag ID to the specified value.
        /// By default, this will mark the tag ID as changed.
        /// </summary>
        /// <param name="tagID">The ID identifying the value to change.</param>
        /// <param name="newValue">The value to which to change the tagged property.</param>
        /// <param name="markAsChanged">Optional bool indicating whether or not to mark the tag as
        /// changed.</param>
        public void SetProperty(AttributeTag tagID, SysProperty newValue, bool markAsChanged = true)
        {
            // Tag ID zero is refused and cannot be stored.
            if (tagID == 0)
            {
                throw new ArgumentException("Cannot set a property with an attribute tag ID of zero.");
            }

            // The value is cast according to its declared type, so a SysProperty whose Value does
            // not match its Type fails here with InvalidCastException.
            switch (newValue.Type)
            {
                case PropertyType.Bool:
                    _bag.SetProperty((AttributeTagID)tagID, (bool)newValue.Value, markAsChanged);
                    break;

                case PropertyType.Double:
                    _bag.SetProperty((AttributeTagID)tagID, (double)newValue.Value, markAsChanged);
                    break;

                case PropertyType.Guid:
                    _bag.SetProperty((AttributeTagID)tagID, (System.Guid)newValue.Value, markAsChanged);
                    break;

                case PropertyType.Int:
                    _bag.SetProperty((AttributeTagID)tagID, (int)newValue.Value, markAsChanged);
                    break;

                case PropertyType.Timestamp:
                    _bag.SetProperty((AttributeTagID)tagID, (DateTime)newValue.Value, markAsChanged);
                    break;

                case PropertyType.UnicodeString:
                    _bag.SetProperty((AttributeTagID)tagID, (string)newValue.Value, markAsChanged);
                    break;

                case PropertyType.UnsignedInt:
                    _bag.SetProperty((AttributeTagID)tagID, (uint)newValue.Value, markAsChanged);
                    break;

                default:
                    // A Type of Unknown, or any type not listed above, cannot be written and is
                    // rejected.
                    throw new System.ArgumentException("Cannot set a property with an unknown property type.");
            }
        }

        /// <summary>Represents one of the events that can be raised by a property bag.</summary>
        public event System.EventHandler<PropertyEventArgs> PropertyChanged
        {
            // Handlers are attached straight to the wrapped bag, so removing one needs the same
            // delegate instance that was added.
            add { _bag.InternalPropertyChanged += value; }
            remove { _bag.InternalPropertyChanged -= value; }
        }

        /// <summary>Represents one of the events that can be raised by a property bag.</summary>
        public event System.EventHandler<PropertyEventArgs> PropertyAdded
        {
            add { _bag.InternalPropertyAdded += value; }
            remove { _bag.InternalPropertyAdded -= value; }
        }

        /// <summary>
        /// Defines the event that is raised when a property is removed.
        /// </summary>
        public event EventHandler<PropertyEventArgs> PropertyRemoved
        {
            add { _bag.InternalPropertyDeleted += value; }
            remove { _bag.InternalPropertyDeleted -= value; }
        }

        /// <summary>
        /// Defines the event that is raised when all properties have been removed from the property bag.
        /// </summary>
        public event EventHandler AllPropertiesRemoved
        {
            add { _bag.AllPropertiesDeleted += value; }
            remove { _bag.AllPropertiesDeleted -= value; }
        }

        /// <summary>Gets an enumerator for the tag IDs of the properties in the property bag.</summary>
        public IEnumerable<AttributeTag> AttributeTagIDs
        {
            // The sequence is lazy and reads the wrapped bag each time it is enumerated, so
            // changes made to the bag in between are visible.
            get { return _bag.PropertyTags.Select(tag => (AttributeTag)tag); }
        }

        /// <summary>Gets an enumerator for the tag IDs of the properties in the property bag, that
        /// have been changed.</summary>
        public IEnumerable<AttributeTag> ChangedTags
        {
            get { return _bag.ChangedTags.Select(tag => (AttributeTag)tag); }
        }

        /// <summary>Clears the internal collection of tag IDs of the properties that are marked
        /// changed.</summary>
        public void ClearChangedTags()
        {
            _bag.ClearChangedTags();
        }

        /// <summary>Copies the properties from the specified property bag into this instance.</summary>
        /// <param name="bag">The property bag from which to copy.</param>
        public void CopyFrom(PropertyBag bag)
        {
            // CopyFrom is CopyTo with the direction reversed: the argument is the source and this
            // instance the target.
            bag.CopyTo(this);
        }

        /// <summary>
        /// Copies the properties from the specified property bag into this instance.
        /// </summary>
        /// <param name="bag">The property bag from which to copy.</param>
        /// <param name="force">Indicates that function should copy a property if it exists in the source
        /// but not in the destination.</param>
        /// <param name="tags">An array of the tags to copy from the source.</param>
        public void CopyFrom(PropertyBag bag, bool force, params AttributeTag[] tags)
        {
            bag.CopyTo(this, force, tags);
        }

        /// <summary>
        /// Gets a bool indicating whether the specified property is marked changed.
        /// </summary>
        /// <param name="tag">The tag ID for which to get the property's changed flag.</param>
        /// <returns>The changed flag for the specified value.</returns>
        public bool IsPropertyChanged(AttributeTag tag)
        {
            return _bag.IsPropertyChanged((AttributeTagID)tag);
        }

        /// <summary>
        /// Sets a bool indicating whether the specified property is changed.
        /// </summary>
        /// <param name="tag">The tag ID for which to set the property's changed flag.</param>
        /// <param name="changed">A bool indicating whether to mark the property changed.</param>
        public void SetPropertyChanged(AttributeTag tag, bool changed)
        {
            _bag.SetPropertyChanged((AttributeTagID)tag, changed);
        }

        /// <summary>
        /// Deletes the property associated with the specified tag ID.
        /// </summary>
        /// <param name="tagID">The tag ID of the property to delete.</param>
        public void DeleteProperty(AttributeTag tagID)
        {
            _bag.DeleteProperty((AttributeTagID)tagID);
        }

        /// <summary>
        /// Removes all properties from the property bag.
        /// </summary>
        public void Clear()
        {
            _bag.DeleteAllProperties();
        }

        /// <summary>
        /// Copies the properties of this instance into the specified property bag.
        /// </summary>
        /// <param name="bag">The property bag to which to copy.</param>
        public void CopyTo(PropertyBag bag)
        {
            _bag.CopyTo(bag._bag);
        }

        /// <summary>
        /// Copies the properties of this instance into the specified property bag.
        /// </summary>
        /// <param name="bag">The property bag to which to copy.</param>
        /// <param name="force">Indicates that function should copy a property if it exists in the source
        /// but not in the destination.</param>
        /// <param name="tags">An array of the tags to copy from the source.</param>
        public void CopyTo(PropertyBag bag, bool force, params AttributeTag[] tags)
        {
            // Each tag is converted to AttributeTagID before being passed on; an empty tag array
            // is still forwarded as an empty array.
            _bag.CopyTo(bag._bag, force, tags.Select(tag => (AttributeTagID)tag).ToArray());
        }
    }

    /// <summary>
    /// Provides data to the property changed event.
    /// </summary>
    public class PropertyEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the tag of the property that has changed.
        /// </summary>
        public AttributeTag TagID
        {
            get { return _tagID; }
        }

        /// <summary>
        /// Gets the value of the property before it was changed.
        /// </summary>
        public SysProperty OldValue
        {
            get { return _oldValue; }
        }

        /// <summary>
        /// Gets the value of the property after it was changed.
        /// </summary>
        public SysProperty NewValue
        {
            get { return _newValue; }
        }

        private AttributeTag _tagID;
        private SysProperty _oldValue;
        private SysProperty _newValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEventArgs"/> class.
        /// </summary>
        /// <param name="tagID">The tag ID of the property.</param>
        /// <param name="oldValue">The value of the property before it was changed.</param>
        /// <param name="newValue">The value of the property after it was changed.</param>
        public PropertyEventArgs(AttributeTag tagID, SysProperty oldValue, SysProperty newValue)
        {
            _tagID = tagID;
            _oldValue = oldValue;
            _newValue = newValue;
        }
    }
}
