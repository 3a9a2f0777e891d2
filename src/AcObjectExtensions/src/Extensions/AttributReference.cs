/*
 * Turns an attribute reference into a standalone DBText by copying each same-named readable
 * property onto a new text object through reflection. The transaction overload can then erase the
 * source attribute.
 */
using System;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    static class _AttributReference
    {
        internal static DBText dtConvertToText(this AttributeReference _att)
        {
            DBText _dbText = new DBText();

            // Both objects are held in object locals because the reflection helper takes its two
            // arguments by ref as object.
            object _source = _att;
            object _target = _dbText;

            CopyObjectProperties(ref _source, ref _target);

            return _dbText;
        }
        internal static DBText dtConvertToText(this AttributeReference _att, Transaction _tr, bool _DeleteAttrib)
        {
            DBText _dbText = new DBText();

            // If the attribute's owner is erased, nothing is copied and the caller gets a blank
            // DBText with default properties.
            if (!_att.OwnerId.IsErased)
            {
                _dbText = dtConvertToText(_att);

                if (_DeleteAttrib)
                {
                    // The layer's lock state is read before the erase so that, if it was reported
                    // locked, the layer helper is called again for the same layer once the
                    // attribute is gone.
                    bool _LayerIsLocked = _Layer.dtLayerIsLocked(_att.LayerId, true, _tr);
                    _att.UpgradeOpen();_att.Erase(true);
                    if (_LayerIsLocked)
                    {
                        _Layer.dtLayerLockUnlock(_att.LayerId, true, _tr);
                    }
                }
            }

            return _dbText;
        }
        #region helper
        private static void CopyObjectProperties(ref object _entSource, ref object _entTarget)
        {
            PropertyInfo[] _targetProps = _entTarget.GetType().GetProperties();
            PropertyInfo[] _sourceProps = _entSource.GetType().GetProperties();

            // Names match without regard to case. The first readable source property with the
            // target's name ends the inner search, whether or not the target can be written. Any
            // getter or setter exception is swallowed, so one failing property does not stop the
            // rest.
            foreach (PropertyInfo _prop in _targetProps)
            {
                foreach (PropertyInfo _propSource in _sourceProps)
                {
                    if (_propSource.CanRead)
                    {
                        if (_propSource.Name.ToUpper() == _prop.Name.ToUpper())
                        {
                            if (_prop.CanWrite)
                            {
                                try
                                {
                                    _prop.SetValue(_entTarget, _propSource.GetValue(_entSource, null), null);
                                }
                                catch { }
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
