using System;

namespace NationalInstruments.Internal.SystemApi
{

    /// <summary>
    /// Represents a variant that can hold property data types such as bool, int, uint, double, string, Guid and DateTime.
    /// </summary>
    /// <remarks>Implements implicit type convertions between SysProperty and its underlying data types (e.g. bool, int, double, etc.)</remarks>
    public sealed class SysProperty
    {
        /// <summary>
        /// Holds the actual value that represents this SysProperty instance.
        /// </summary>
        object _value;

        /// <summary>
        /// Holds the type identifer of the value represented by this instance.
        /// </summary>
        PropertyType _type;

        #region Construction

        /// <summary>
        /// Initializes a new instance of the SysProperty class that contains a bool value.
        /// </summary>
        /// <param name="value">The bool value that the created instance represents.</param>
        public SysProperty(bool value) : this((object)value, PropertyType.Bool)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SysProperty class that contains a signed 32-bit integer value.
        /// </summary>
        /// <param name="value">The int value that the created instance represents.</param>
        public SysProperty(int value) : this((object)value, PropertyType.Int)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SysProperty class that contains an unsigned 32-bit integer value.
        /// </summary>
        /// <param name="value">The uint value that the created instance represents.</param>
        public SysProperty(uint value) : this((object)value, PropertyType.UnsignedInt)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SysProperty class that contains a floating point double-precision value.
        /// </summary>
        /// <param name="value">The double value that the created instance represents.</param>
        public SysProperty(double value) : this((object)value, PropertyType.Double)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SysProperty class that contains a null-terminated Unicode string value.
        /// </summary>
        /// <param name="value">The string value that the created instance represents.</param>
        public SysProperty(string value) : this((object)value, PropertyType.UnicodeString)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SysProperty class that contains a GUID value.
        /// </summary>
        /// <param name="value">The Guid value that the created instance represents.</param>
        public SysProperty(Guid value) : this((object)value, PropertyType.Guid)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SysProperty class that contains a DateTime value.
        /// </summary>
        /// <param name="value">The DateTime that the created instance represents.</param>
        public SysProperty(DateTime value) : this((object)value, PropertyType.Timestamp)
        {
        }

        /// <summary>
        /// Lets a value be paired with any declared type; MatchType uses this to re-tag a numeric
        /// value without converting the boxed value.
        /// </summary>
        internal SysProperty(object value, PropertyType type)
        {
            _value = value;
            _type = type;
        }

        #endregion

        /// <summary>
        /// Gets value of the data type wrapped by this instance.
        /// </summary>
        public object Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets type of the data this property represents.
        /// </summary>
        public PropertyType Type
        {
            get { return _type; }
        }

        #region Overrides

        /// <summary>
        /// Determines whether the possibly-unboxed value of the specified object is equal to
        /// the possibly-unboxed value of the current instance.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the possibly-unboxed value of this instance.</param>
        /// <returns>
        /// true if the possibly-unboxed value of this instance and obj are equal; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // If compared with another SysProperty instance, it uses the == operator for the comparison
            if (obj is SysProperty)
            {
                // Dispatches to the typed overload, which uses ==, so two properties compare by
                // value and not by reference.
                return Equals((SysProperty)obj);
            }
            else if (_value == null || obj == null)
            {
                // A null value equals only a null argument.
                return _value == obj;
            }
            else if(_value.Equals(obj))
            {
                return true;
            }
            else
            {
                // Numbers compare as doubles, which hold every int and uint exactly, so
                // new SysProperty(5) equals 5.0 but not 5.4. A value that is no number is unequal.
                try
                {
                    return IsNumeric && (obj is IConvertible) && Convert.ToDouble(_value) == Convert.ToDouble(obj, null);
                }
                catch (SystemException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns a value that indicates whether this instance is equal to another instance.
        /// </summary>
        /// <param name="other">The property to compare to this instance.</param>
        /// <returns>True if the values of this instance and other are equal; otherwise, false.</returns>
        public bool Equals(SysProperty other)
        {
            return (this == other);
        }

        /// <summary>
        /// Returns the hash code of the possibly-unboxed value wrapped by this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Numbers hash as doubles, so an int 5 and a double 5.0, which are equal, hash alike.
            return _value == null ? 0 : (IsNumeric ? Convert.ToDouble(_value) : _value).GetHashCode();
        }

        /// <summary>
        /// Returns the possibly-unboxed value wrapped by this instance.
        /// </summary>
        /// <returns>A string that represents the value of this instance.</returns>
        public override string ToString()
        {
            return _value == null ? null : _value.ToString();
        }
        #endregion

        #region Operators

        /// <summary>
        /// Determines whether the current SysProperty instance is equal to the specified
        /// property.
        /// </summary>
        /// <param name="a">SysProperty instance A.</param>
        /// <param name="b">SysProperty instance B.</param>
        /// <returns>True if the objects are equal.  False otherwise.</returns>
        public static bool operator ==(SysProperty a, SysProperty b)
        {
            // Cast to object so the null checks do not call this operator again and recurse.
            object a_obj = a, b_obj = b;

            // Deal with NULL SysProperty instances handling
            if (a_obj == null || b_obj == null)
            {
                return a_obj == b_obj;
            }
            // Deal with the case of null values
            if (a._value == null || b._value == null)
            {
                // Two null values are equal only when their declared types are the same too.
                return a._type == b._type
                    && a._value == b._value;
            }

            // Check whether the types match first to short circuit the value evaluation
            if (a._type == b._type
                && a._value.Equals(b._value))
            {
                return true;
            }

            // Numbers of different types compare as doubles, which hold every int and uint exactly
            return a.IsNumeric && b.IsNumeric
                && Convert.ToDouble(a._value) == Convert.ToDouble(b._value);
        }

        /// <summary>
        /// Determines whether the current SysProperty instance is not equal to the specified
        /// property.
        /// </summary>
        /// <param name="a">SysProperty instance A.</param>
        /// <param name="b">SysProperty instance B.</param>
        /// <returns>True if the objects are not equal.  False otherwise.</returns> 
        public static bool operator !=(SysProperty a, SysProperty b)
        {
            return !(a == b);
        }

        #endregion

        #region implicit type operators

        /// <summary>
        /// Returns the possibly-unboxed value of this SysProperty instance as the underlying type.
        /// </summary>
        /// <param name="value">The SysProperty instance to unbox.</param>
        /// <returns>The possibly-unboxed value wrapped by this instance, reinterpreted as the underlying type.</returns>
        public static implicit operator bool(SysProperty value)
        {
            try
            {
                // Only a boxed bool unboxes here; any other value, including a numeric one,
                // becomes PropertyMismatchException.
                return (bool)value._value;
            }
            catch(InvalidCastException)
            {
                throw new PropertyMismatchException(value._type, PropertyType.Bool);
            }
        }

        /// <summary>
        /// Returns the possibly-unboxed value of this SysProperty instance as the underlying type.
        /// </summary>
        /// <param name="value">The SysProperty instance to unbox.</param>
        /// <returns>The possibly-unboxed value wrapped by this instance, reinterpreted as the underlying type.</returns>
        public static implicit operator int(SysProperty value)
        {
            // Any of the three numeric types can be read as int, but Convert.ToInt32 rounds and
            // range-checks: a double 2.5 gives 2, and a uint above int.MaxValue throws
            // OverflowException.
            if (!value.IsNumeric)
            {
                throw new PropertyMismatchException(value._type, PropertyType.Int);
            }

            return Convert.ToInt32(value._value);
        }

        /// <summary>
        /// Returns the possibly-unboxed value of this SysProperty instance as the underlying type.
        /// </summary>
        /// <param name="value">The SysProperty instance to unbox.</param>
        /// <returns>The possibly-unboxed value wrapped by this instance, reinterpreted as the underlying type.</returns>
        public static implicit operator uint(SysProperty value)
        {
            if (!value.IsNumeric)
            {
                throw new PropertyMismatchException(value._type, PropertyType.UnsignedInt);
            }

            // A negative int or double throws OverflowException rather than wrapping round.
            return Convert.ToUInt32(value._value);
        }

        /// <summary>
        /// Returns the possibly-unboxed value of this SysProperty instance as the underlying type.
        /// </summary>
        /// <param name="value">The SysProperty instance to unbox.</param>
        /// <returns>The possibly-unboxed value wrapped by this instance, reinterpreted as the underlying type.</returns>
        public static implicit operator double(SysProperty value)
        {
            if (!value.IsNumeric)
            {
                throw new PropertyMismatchException(value._type, PropertyType.Double);
            }

            return Convert.ToDouble(value._value);
        }

        /// <summary>
        /// Returns the possibly-unboxed value of this SysProperty instance as the underlying type.
        /// </summary>
        /// <param name="value">The SysProperty instance to unbox.</param>
        /// <returns>The possibly-unboxed value wrapped by this instance, reinterpreted as the underlying type.</returns>
        public static implicit operator Guid(SysProperty value)
        {
            try
            {
                return (Guid)value._value;
            }
            catch (InvalidCastException)
            {
                throw new PropertyMismatchException(value._type, PropertyType.Guid);
            }
        }

        /// <summary>
        /// Returns the possibly-unboxed value of this SysProperty instance as the underlying type.
        /// </summary>
        /// <param name="value">The SysProperty instance to unbox.</param>
        /// <returns>The possibly-unboxed value wrapped by this instance, reinterpreted as the underlying type.</returns>
        public static implicit operator string(SysProperty value)
        {
            try
            {
                // A null value casts to a null string without error; only a non-string value
                // throws.
                return (string)value._value;
            }
            catch (InvalidCastException)
            {
                throw new PropertyMismatchException(value._type, PropertyType.UnicodeString);
            }
        }

        /// <summary>
        /// Returns the possibly-unboxed value of this SysProperty instance as the underlying type.
        /// </summary>
        /// <param name="value">The SysProperty instance to unbox.</param>
        /// <returns>The possibly-unboxed value wrapped by this instance, reinterpreted as the underlying type.</returns>
        public static implicit operator DateTime(SysProperty value)
        {
            try
            {
                // A null value cannot unbox to DateTime and throws NullReferenceException, which
                // is not caught here.
                return (DateTime)value._value;
            }
            catch(InvalidCastException)
            {
                throw new PropertyMismatchException(value._type, PropertyType.Timestamp);
            }
        }

        /// <summary>
        /// Returns a SysProperty instance that has been initialized with the specified value.
        /// </summary>
        /// <param name="value">The value with which to initialize the SysProperty instance.</param>
        /// <returns>A SysProperty instance initialized with the specified value.</returns>
        public static implicit operator SysProperty(bool value)
        {
            return new SysProperty(value);
        }

        /// <summary>
        /// Returns a SysProperty instance that has been initialized with the specified value.
        /// </summary>
        /// <param name="value">The value with which to initialize the SysProperty instance.</param>
        /// <returns>A SysProperty instance initialized with the specified value.</returns>
        public static implicit operator SysProperty(int value)
        {
            return new SysProperty(value);
        }

        /// <summary>
        /// Returns a SysProperty instance that has been initialized with the specified value.
        /// </summary>
        /// <param name="value">The value with which to initialize the SysProperty instance.</param>
        /// <returns>A SysProperty instance initialized with the specified value.</returns>
        public static implicit operator SysProperty(uint value)
        {
            return new SysProperty(value);
        }

        /// <summary>
        /// Returns a SysProperty instance that has been initialized with the specified value.
        /// </summary>
        /// <param name="value">The value with which to initialize the SysProperty instance.</param>
        /// <returns>A SysProperty instance initialized with the specified value.</returns>
        public static implicit operator SysProperty(double value)
        {
            return new SysProperty(value);
        }

        /// <summary>
        /// Returns a SysProperty instance that has been initialized with the specified value.
        /// </summary>
        /// <param name="value">The value with which to initialize the SysProperty instance.</param>
        /// <returns>A SysProperty instance initialized with the specified value.</returns>
        public static implicit operator SysProperty(Guid value)
        {
            return new SysProperty(value);
        }

        /// <summary>
        /// Returns a SysProperty instance that has been initialized with the specified value.
        /// </summary>
        /// <param name="value">The value with which to initialize the SysProperty instance.</param>
        /// <returns>A SysProperty instance initialized with the specified value.</returns>
        public static implicit operator SysProperty(string value)
        {
            return new SysProperty(value);
        }

        /// <summary>
        /// Returns a SysProperty instance that has been initialized with the specified value.
        /// </summary>
        /// <param name="value">The value with which to initialize the SysProperty instance.</param>
        /// <returns>A SysProperty instance initialized with the specified value.</returns>
        public static implicit operator SysProperty(DateTime value)
        {
            return new SysProperty(value);
        }
        
        #endregion

        /// <summary>
        /// Int, UnsignedInt and Double are the only types that compare and convert across one
        /// another.
        /// </summary>
        private bool IsNumeric
        {
            get
            {
                return (_type == PropertyType.Int)
                    || (_type == PropertyType.UnsignedInt)
                    || (_type == PropertyType.Double);

            }
        }

        private bool IsMatchingType(SysProperty other)
        {
            if (_type == other._type)
            {
                return true;
            }

            if (IsNumeric && other.IsNumeric)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches the type of supplied property to this property type declaration.
        /// </summary>
        /// <param name="property">The property to reinterpret cast.</param>
        /// <returns>A new instance of SysProperty sharing the declared type with 'this'.</returns>
        /// <remarks>This method is used to match numerically typed property bag properties so
        /// that optional parameter properties default to the correct type when SysProperty
        /// is constructed from some declared type in generated code.
        /// For example if the default value were initialized to int, but specified to be uint32, 
        /// result type would be int.</remarks>
        internal SysProperty MatchType(SysProperty property)
        {
            // When the property already equals this one, this instance is returned, keeping this
            // declared type even if the property's type differs.
            if (this == property)
            {
                return this;
            }
            else if ((property._type == _type) ||
                     (IsNumeric && property.IsNumeric))
            {
                // The value is kept as it is and only the declared type changes, so a boxed int
                // can be marked UnsignedInt; casting Value straight to the declared type can then
                // fail.
                return new SysProperty(property._value, _type);
            }
            else
            {
                // Arguments are this type as the existing one and the property's type as the one
                // requested.
                throw new PropertyMismatchException(_type, property._type);
            }
        }
    }
}
