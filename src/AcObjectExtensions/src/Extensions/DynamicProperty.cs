/*
 * Keeps the names and type codes of block dynamic properties in a list that can be searched by
 * name without regard to case, and read back as values from a block reference. The state
 * subclasses add a stored list of strings and otherwise differ only by type.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    internal class DynamicPropertyCollection : List<DynamicProperty>
    {
        public List<string> _PropertyNames
        {
            // Builds a new list of names in list order on every read, so changing it does not
            // change the collection.
            get { return this.ConvertAll(o => o.Name).ToList(); }
        }
        public bool Contains(string _Name)
        {
            // Both names are upper-cased, so "Width" and "WIDTH" match. A null name in the list or
            // in the argument makes ToUpper throw.
            return 0 < (from o in this where o.Name.ToUpper() == _Name.ToUpper() select o).Count();
        }
        public bool Contains(DynamicProperty _dynProp)
        {
            // Matches by name only, so a different instance with the same name counts as
            // contained.
            return 0 < (from o in this where o.Name.ToUpper() == _dynProp.Name.ToUpper() select o).Count();
        }
        public DynamicProperty Get(string _Name)
        {
            // Returns null when the name is absent. When names are duplicated, the earliest entry
            // in list order wins.
            if (!Contains(_Name)) { return null; }
            return (from o in this where o.Name.ToUpper() == _Name.ToUpper() select o).First();
        }
        public Dictionary<DynamicProperty, object> GetValues(BlockReference _br)
        {
            Dictionary<DynamicProperty, object> _values = new Dictionary<DynamicProperty, object>();
            // Keys are the list's own instances. Adding the same instance twice makes
            // Dictionary.Add throw, while two separate instances that share a name each get their
            // own entry.
            foreach (DynamicProperty d in this)
            {
                _values.Add(d, _br.dtGetDynamicProperty(d));
            }
            return _values;
        }
    }
    internal class DynamicProperty
    {
        private string _Name;
        private short _TypeCode;

        public string Name { get { return _Name; } set { _Name = value; } }
        public short TypeCode { get { return _TypeCode; } set { _TypeCode = value; } }

        public DynamicProperty(string _PropName, short _PropTypecode)
        {
            _Name = _PropName;
            _TypeCode = _PropTypecode;
        }
    }
    internal class DynamicPropertyState : DynamicProperty
    {
        private List<string> _VisibilityStates;

        public DynamicPropertyState(string _PropName, short _PropTypecode, List<string> _VisStates) : base(_PropName, _PropTypecode)
        {
            _VisibilityStates = _VisStates;
        }
    }
    internal class DynamicPropertyVisibilityState : DynamicPropertyState
    {
        public DynamicPropertyVisibilityState(string _PropName, short _PropTypecode, List<string> _VisStates) : base(_PropName, _PropTypecode, _VisStates) {}
    }
    internal class DynamicPropertyLookupTable : DynamicPropertyState
    {
        public DynamicPropertyLookupTable(string _PropName, short _PropTypecode, List<string> _TableValues) : base(_PropName, _PropTypecode, _TableValues) {}
    }
}
