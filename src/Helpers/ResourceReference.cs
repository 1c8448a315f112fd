/*
 * Holds a resource's type, name and two long values as plain read-write properties, with no
 * validation; unset strings stay null and unset numbers stay 0.
 */
using System;

namespace Soltemex.DroidBuilder.Helpers
{
    public class ResourceReference
    {
        string _type;
        string _name;
        long _value;
        long _updatedValue;

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public long Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Kept apart from Value, and nothing here copies one into the other, so it stays 0 until
        /// set.
        /// </summary>
        public long UpdatedValue
        {
            get { return _updatedValue; }
            set { _updatedValue = value; }
        }
    }
}
