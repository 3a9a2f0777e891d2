/*
 * Base for the editable part definitions. A shared static resource dictionary supplies localized
 * tooltip and display texts. The Properties getter uses reflection to turn each public property
 * that has a resource entry into a Property bound to this object. Each subclass supplies its own
 * Draw. ResDic must be assigned before any text or Properties is read, since every lookup
 * dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.Reflection;

namespace meldaNix.lorviRo.Bauteile.DataElements
{
    public abstract class BindingObject
    {
        /// <summary>
        /// Static, so one dictionary serves every instance and also Property.Name; keys are texts
        /// such as "Add" or a type name.
        /// </summary>
        internal static ResourceDictionary ResDic;
        internal static GeländerData GewähltesGeländer;

        public abstract void Draw(GeländerData _SelectedGeländer);

        [XmlIgnore]
        public string TT_Add
        {
            get
            {
                if (ResDic.Contains("Add"))
                    return (string)ResDic["Add"];
                else
                    return "";
            }
        }

        [XmlIgnore]
        public string TT_Delete
        {
            get
            {
                if (ResDic.Contains("Delete"))
                    return (string)ResDic["Delete"];
                else
                    return "";
            }
        }

        [XmlIgnore]
        public string TT_Draw
        {
            get
            {
                if (ResDic.Contains("Draw"))
                    return (string)ResDic["Draw"];
                else
                    return "";
            }
        }

        [XmlIgnore]
        public string Name
        {
            // Looks up the runtime type name, so a LeiterData instance reads the entry keyed
            // "LeiterData"; a missing key gives an empty string.
            get
            {
                if (ResDic.Contains(this.GetType().Name))
                    return (string)ResDic[this.GetType().Name];
                else
                    return "";
            }
        }
        private string _PartName;
        public string PartName
        {
            get { return _PartName; }
            set { _PartName = value; }
        }

        private string _PartImage;
        public string PartImage
        {
            get { return _PartImage; }
            set { _PartImage = value; }
        }

        private List<Property> _Properties;
        [XmlIgnore]
        public List<Property> Properties
        {
            // Built fresh on every read. A property is listed only when its resource key exists,
            // because Property.Name returns an empty string otherwise. Assigning Value sends the
            // current value back through Property's typed setter.
            get
            {
                List<Property> Props = new List<Property>();
                PropertyInfo[] objectProperties = this.GetType().GetProperties();
                Property prop;
                foreach (PropertyInfo p in objectProperties)
                {
                    prop = new Property(this);
                    prop.ObjectName = p.Name;
                    if (prop.Name == "")
                        continue;
                    prop.Value = p.GetValue(this,null);
                    Props.Add(prop);
                }
                return Props;
            }
            set
            {
                _Properties = value;
            }
        }
    }
}
