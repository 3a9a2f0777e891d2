/*
 * Holds one object of any type in a settable Item property, so it can be passed around or bound as
 * a single wrapper.
 */
using System.Xml.Serialization;

namespace meldaNix.lorviRo.Bauteile.DataElements
{
    public class BindingHelper
    {
        private object _Item;
        public object Item 
        {
            get
            {
                return _Item;
            }
            set 
            {
                _Item = value;
            }
        }

        public BindingHelper(object _item)
        {
            _Item = _item;
        }
    }
}
