/*
 * Extension methods for an AttributeCollection that open each attribute reference through a
 * caller-supplied Transaction to read, change, move, erase or convert it to text. Reading methods
 * build a list or a tag-keyed dictionary, and writing methods open each attribute for write and
 * apply the value whose key matches its tag. dtMoveAttributes hands off to dtTransformAttributes,
 * and dtRemoveFieldLinks chains dtGetAttributes and dtSetAttributes so the displayed text survives
 * the removal of fields. The transaction must stay active for the whole call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    static class _AttributeCollection
    {
        /// <summary>
        /// Skips attributes whose own id or owner is erased and converts each remaining one through
        /// AttributeReference.dtConvertToText, passing _DeleteAttribute through unchanged.
        /// </summary>
        internal static List<DBText> dtConvertToText(
            this AttributeCollection _atts, Transaction _tr, bool _DeleteAttribute)
        {
            List<DBText> result = new List<DBText>();

            // The try wraps the whole loop, so the first exception ends the iteration silently and
            // the texts collected up to that point are returned.
            try
            {
                foreach (ObjectId objId in _atts)
                {
                    if (!objId.IsErased)
                    {
                        AttributeReference att = (AttributeReference)_tr.GetObject(objId, OpenMode.ForRead);

                        if (!att.OwnerId.IsErased)
                        {
                            result.Add(att.dtConvertToText(_tr, _DeleteAttribute));
                        }

                        att.Close();
                    }
                }
            }
            catch (System.Exception) { }

            return result;
        }
        /// <summary>
        /// Erases each attribute whose own id and owner are not already erased.
        /// </summary>
        internal static void dtDeleteAll(this AttributeCollection _atts, Transaction _tr)
        {
            foreach (ObjectId id in _atts)
            {
                if (!id.IsErased)
                {
                    AttributeReference att = (AttributeReference)_tr.GetObject(id, OpenMode.ForRead);
                    try
                    {
                        if (!att.OwnerId.IsErased)
                        {
                            // The lock state is read before the erase, so that dtLayerLockUnlock
                            // is called on the attribute's layer afterwards only when that layer
                            // was locked.
                            bool _LayerIsLocked = _Layer.dtLayerIsLocked(att.LayerId, true, _tr);
                            // The attribute was opened ForRead, so UpgradeOpen is required before
                            // Erase can modify it.
                            att.UpgradeOpen();att.Erase(true);
                            if (_LayerIsLocked)
                            {
                                _Layer.dtLayerLockUnlock(att.LayerId, true, _tr);
                            }
                        }
                    }
                    finally { if (att != null) { att.Dispose(); } }
                }
            }
        }
        internal static void dtMoveAttributes(this AttributeCollection _atts, Transaction _tr, Vector3d _moveVector)
        {
            // For example, a vector of (10,0,0) gives a matrix that shifts every attribute 10
            // units along X.
            Matrix3d dispMatrix = Matrix3d.Displacement(_moveVector);
            _atts.dtTransformAttributes(_tr, dispMatrix);
        }
        internal static void dtTransformAttributes(this AttributeCollection _atts, Transaction _tr, Matrix3d _TransMatrix)
        {
            foreach (ObjectId objId in _atts)
            {
                AttributeReference att = (AttributeReference)_tr.GetObject(objId, OpenMode.ForWrite);
                att.TransformBy(_TransMatrix);
                att.Close();
            }
        }
        /// <summary>
        /// Returns a Dictionary with the Tags as Key and current Value as Value from a AttributeCollection
        /// </summary>
        /// <param name="_tr">valid Transaction</param>
        internal static Dictionary<string, string> dtGetAttributes(this AttributeCollection _atts, Transaction _tr)
        {
            Dictionary<string, string> _attValues = new Dictionary<string, string>();

            foreach (ObjectId objId in _atts)
            {
                AttributeReference att = (AttributeReference)_tr.GetObject(objId, OpenMode.ForRead);

                // Keys are the tags with their case unchanged, and for duplicate tags only the
                // first attribute's value is kept.
                if (!_attValues.ContainsKey(att.Tag)) { _attValues.Add(att.Tag, att.TextString); }

                att.Close();
            }

            return _attValues;
        }
        /// <returns>Dictionary<string(TAG|uppercase), object(ObjectId|string)></returns>
        internal static Dictionary<string, object> dtGetAttributes(this AttributeCollection _atts, Transaction _tr, bool _AsObjectId)
        {
            // Keys are upper-cased tags. Add throws on a duplicate key and the empty catch
            // swallows it, so tags "a" and "A" collapse into one entry holding the first
            // attribute's ObjectId or text.
            Dictionary<string, object> _attributes = new Dictionary<string, object>();

            foreach (ObjectId objId in _atts)
            {
                if (!objId.IsErased)
                {
                    using (AttributeReference att = (AttributeReference)_tr.GetObject(objId, OpenMode.ForRead))
                    {
                        if (_AsObjectId)
                        {
                            try { _attributes.Add(att.Tag.ToUpper(), objId); }
                            catch { }
                        }
                        else
                        {
                            try { _attributes.Add(att.Tag.ToUpper(), att.TextString); }
                            catch { }
                        }
                    }
                }
            }

            return _attributes;
        }

        internal static void dtSetAttributes(this AttributeCollection _atts, Transaction _tr, Dictionary<string, string> _NewValues)
        {
            foreach (ObjectId objId in _atts)
            {
                AttributeReference att = (AttributeReference)_tr.GetObject(objId, OpenMode.ForWrite);

                // The exact tag is tried first, then its upper-case form. For example, tag "Name"
                // with only the key "NAME" present still takes that key's value. Attributes
                // without a matching key keep their text.
                if (_NewValues.ContainsKey(att.Tag))
                {
                    att.TextString = _NewValues[att.Tag];
                }
                else if (_NewValues.ContainsKey(att.Tag.ToUpper()))
                {
                    att.TextString = _NewValues[att.Tag.ToUpper()];
                }

                att.Close();
            }
        }
        /// <summary>
        /// Matches on the exact tag only, with no upper-case fallback, and attributes with no
        /// matching key are left unchanged.
        /// </summary>
        internal static void dtSetAttributesWidthFactors(this AttributeCollection _atts, Transaction _tr, Dictionary<string, double> _NewWidths)
        {
            foreach (ObjectId objId in _atts)
            {
                AttributeReference att = (AttributeReference)_tr.GetObject(objId, OpenMode.ForWrite);

                if (_NewWidths.ContainsKey(att.Tag)) { att.WidthFactor = _NewWidths[att.Tag]; }

                att.Close();
            }
        }
        internal static void dtSetAttributesRotation(this AttributeCollection _atts, Transaction _tr, Dictionary<string, double> _NewRotations, bool _Add)
        {
            foreach (ObjectId objId in _atts)
            {
                AttributeReference att = (AttributeReference)_tr.GetObject(objId, OpenMode.ForWrite);

                if (_NewRotations.ContainsKey(att.Tag))
                {
                    // With _Add true the value is added to the current rotation in radians, so 0.5
                    // plus 0.25 gives 0.75. With _Add false the current rotation is replaced.
                    att.Rotation = _Add ? (att.Rotation + _NewRotations[att.Tag]) : _NewRotations[att.Tag];
                }

                att.Close();
            }
        }

        internal static void dtRemoveFieldLinks(this AttributeCollection _atts, Transaction _tr)
        {
            // Values are captured before the fields are removed so they can be written back as
            // plain text. Because dtGetAttributes keeps only the first value per tag, attributes
            // that share a tag all receive that first value.
            Dictionary<string, string> _atValues = _atts.dtGetAttributes(_tr);

            foreach (ObjectId objId in _atts)
            {
                AttributeReference att = (AttributeReference)_tr.GetObject(objId, OpenMode.ForWrite);
                // Only attributes that report fields are changed, and the text they showed is
                // restored by the dtSetAttributes call below.
                if (att.HasFields) { att.RemoveField(); }
                att.Close();
            }

            _atts.dtSetAttributes(_tr, _atValues);
        }
    }
}
