using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    /// <summary>Eine Blockreferenz mit ihrem Block und dem Bereich, in dem sie steht.</summary>
    internal class OwnerByBlockreference
    {
        internal ObjectId BlockReferenceId { get; }
        internal string BlockName { get; }
        /// <summary>
        /// Id of the record that holds the reference: model space, a layout or another block
        /// definition.
        /// </summary>
        internal ObjectId OwnerId { get; }

        /// <summary>
        /// Values are copied here, so the entry stays usable after the reference is closed or
        /// disposed.
        /// </summary>
        internal OwnerByBlockreference(BlockReference _br)
        {
            BlockReferenceId = _br.ObjectId;
            BlockName = _br.Name;
            OwnerId = _br.OwnerId;
        }
    }

    /// <summary>Alle Blockreferenzen einer Zeichnung mit ihren Bereichen.</summary>
    internal class OwnersByBlockreference : List<OwnerByBlockreference>
    {
    }
}
