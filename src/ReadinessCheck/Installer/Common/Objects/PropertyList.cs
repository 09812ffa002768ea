/*
 * Stores name/value string pairs and reads them back by name, ignoring case, either converted to a
 * requested type or split into a list. Lookups never throw: a missing name or a failed conversion
 * yields the caller's fallback value. PropertyList is its own enumerator, so one position field is
 * shared by every loop over the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Installer.Common.Objects
{
    public class Property
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsLoggable { get; set; }

        public Property(string name, string value, bool loggable = true)
        {
            Name = name;
            Value = value;
            IsLoggable = loggable;
        }

        /// <summary>
        /// Splits at the first '=' only, so 'Mode=a=b' gives Name 'Mode' and Value 'a=b'. Text with
        /// no '=' has no second part and throws IndexOutOfRangeException.
        /// </summary>
        public Property(string nameAndValue, bool loggable = true)
        {
            char[] delimiters = { '=' };
            string[] keyvalue = nameAndValue.Split(delimiters, 2);
            Name = keyvalue[0];
            Value = keyvalue[1];
            IsLoggable = loggable;
        }
    }
    public class PropertyList : IEnumerable, IEnumerator
    {
        private List<Property> Value { get; set; }
        public int Count
        {
            get
            {
                return Value.Count;
            }
        }

        private int position = -1;

        public PropertyList()
        {
            Value = new List<Property>();
        }

        public void Add(Property property)
        {
            Value.Add(property);
        }

        public string Get(string name)
        {
            return Get(name, string.Empty);
        }
        public T Get<T>(string name)
        {
            return Get(name, default(T));
        }

        /// <summary>
        /// A missing name leaves p null, and the resulting exception is caught like a failed
        /// conversion, so both cases return returnValue. Enums parse by name, ignoring case; other
        /// types go through Convert.ChangeType, so '42' read as int gives 42, while 'abc' gives
        /// returnValue.
        /// </summary>
        public T Get<T>(string name, T returnValue)
        {
            try
            {
                Type targetType = typeof(T);
                Property p = Value.Find(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
                if (targetType.IsEnum)
                {
                    return (T)Enum.Parse(targetType, p.Value, true);
                }
                return (T)Convert.ChangeType(p.Value, targetType);
            }
            catch
            {
                return returnValue;
            }
        }

        /// <summary>
        /// A missing name yields a one-item list holding returnValue; 'a;b' split on ';' gives
        /// ['a', 'b'].
        /// </summary>
        public List<string> Get(string name, string returnValue, char delimiter)
        {
            try
            {
                return new List<string>(Value.Find(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase)).Value.Split(delimiter));
            }
            catch
            {
                return new List<string>(new string[] { returnValue });
            }
        }

        public Property GetProperty(string name)
        {
            try
            {
                return Value.Find(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Resets and returns this same instance, so starting a second loop, even one nested inside
        /// the first, restarts the shared position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }
        public bool MoveNext()
        {
            position++;
            return (position < Value.Count);
        }
        public void Reset()
        {
            position = -1;
        }
        public object Current
        {
            get
            {
                return Value[position];
            }
        }
        public void ForEach(Action<Property> action)
        {
            foreach (Property p in this)
            {
                action.Invoke(p);
            }
        }
    }
}
