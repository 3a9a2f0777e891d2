/*
 * Wraps one named property of a BindingObject for display. Name is the localized label from the
 * shared resource dictionary. Value reads or writes the real property by reflection, converting
 * input text to the property's type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace meldaNix.lorviRo.Bauteile.DataElements
{
    public class Property
    {
        private BindingObject _boundObject;

        private string _ObjectName;
        [XmlIgnore]
        public string ObjectName
        {
            get {
                return _ObjectName; 
            }
            set {
                _ObjectName = value;
            }
        }

        private string _Name;
        [XmlIgnore]
        public string Name
        {
            get {
                if (_ObjectName != null && BindingObject.ResDic.Contains(_ObjectName))
                    return (string)BindingObject.ResDic[_ObjectName];
                return "";
            }
        }

        [XmlIgnore]
        public object Value
        {
            get
            {
                // ObjectName must name a public property of the bound object. The parameterless
                // constructor leaves no bound object, so only the other constructor makes Value
                // usable.
                return _boundObject.GetType().GetProperty(_ObjectName).GetValue(_boundObject, null);
            }
            // Example: "12.5" sets a double property to 12.5, and "7" sets an int to 7. Text that
            // fails parsing under the current culture, or any other property type, leaves the
            // value unchanged. A null value throws for double and int properties because ToString
            // is called on it.
            set
            {
                double _dValue;
                if (_boundObject.GetType().GetProperty(_ObjectName).PropertyType == typeof(double)
                    && double.TryParse(value.ToString(), out _dValue))
                    _boundObject.GetType().GetProperty(_ObjectName).SetValue(_boundObject, _dValue, null);
                int _iValue;
                if (_boundObject.GetType().GetProperty(_ObjectName).PropertyType == typeof(int)
                    && int.TryParse(value.ToString(), out _iValue))
                    _boundObject.GetType().GetProperty(_ObjectName).SetValue(_boundObject, _iValue, null);
                if (_boundObject.GetType().GetProperty(_ObjectName).PropertyType == typeof(string))
                    _boundObject.GetType().GetProperty(_ObjectName).SetValue(_boundObject, value, null);
            }
        }

        public Property() { }

        public Property(BindingObject _bo)
        {
            _boundObject = _bo;
        }
    }
}
