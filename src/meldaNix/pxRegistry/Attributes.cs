/*
 * Declares attributes that tag properties with metadata, each usable once per property: a prompt
 * position and message, a Lisp parameter position, which point or direction component of a line
 * pair, line or block a property holds, a block-name position, and which named field a property
 * fills. None holds logic; each constructor copies its arguments into public fields.
 */
using System;

namespace meldaNix.pxRegistry
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class FilterAttribute : Attribute
    {
        public bool CanOverwriteByJig = false;
        public int Position = 0;
        public string AbfrageMessage;
        /// <summary>
        /// Field initializers run before this body, so the passed values replace them; leaving out
        /// the third argument keeps CanOverwriteByJig false.
        /// </summary>
        public FilterAttribute(int _Position, string _AbfrageMessage, bool _CanOverwriteByJig = false)
        {
            CanOverwriteByJig = _CanOverwriteByJig;
            Position = _Position;
            AbfrageMessage = _AbfrageMessage;
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class LispParameterPositionAttribute : Attribute
    {
        public int Position = 0;
        public LispParameterPositionAttribute(int _Position)
        {
            Position = _Position;
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class Position : Attribute
    {
        public PositionFor UsePositionFor;

        public Position(PositionFor _pfor)
        {
            UsePositionFor = _pfor;
        }

        /// <summary>
        /// The three targets are numbered in the same order as the groups of VectorFor below.
        /// </summary>
        public enum PositionFor : short
        {
            LineLine = 0,
            Line = 1,
            Block = 2
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class Vector : Attribute
    {
        public VectorFor UseVectorFor;

        public Vector(VectorFor _vfor)
        {
            UseVectorFor = _vfor;
        }

        /// <summary>
        /// Values run three per target in PositionFor order, so value = target*3 + axis; for
        /// example Block_Z = 2*3 + 2 = 8 and Line_X = 1*3 + 0 = 3.
        /// </summary>
        public enum VectorFor : short
        {
            LineLine_X = 0,
            LineLine_Y = 1,
            LineLine_Z = 2,
            Line_X     = 3,
            Line_Y     = 4,
            Line_Z     = 5,
            Block_X    = 6,
            Block_Y    = 7,
            Block_Z    = 8
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class BlockNameAttribute : Attribute
    {
        public int Position;
        public BlockNameAttribute(int _Position)
        {
            Position = _Position;
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class UseForAttributAttribute : Attribute
    {
        public UseForAttributName _UseFor;

        public UseForAttributAttribute(UseForAttributName _fuer)
        {
            _UseFor = _fuer;
        }

        /// <summary>
        /// Numbering starts at 1, so the enum's default value 0 matches no named member.
        /// </summary>
        public enum UseForAttributName
        {
            BENENNUNG  = 1,
            LAENGE     = 2,
            LAENGE2    = 3,
            LTGNR      = 4,
            DN         = 5,
            DN2        = 6,
            PN         = 7,
            NORM       = 8,
            WERKSTOFF  = 9,
            MKL        = 10,
            S1         = 11,
            S2         = 12,
            DA1        = 13,
            DA2        = 14,
            HERSTELLER = 15,
            BESTELLNR  = 16,
            GEWICHT    = 17,
            /// <summary>
            /// The nine free slots take the consecutive values 18 to 26, and ENummer follows at 27.
            /// </summary>
            FREI1      = 18,
            FREI2      = 19,
            FREI3      = 20,
            FREI4      = 21, 
            FREI5      = 22,
            FREI6      = 23,
            FREI7      = 24,
            FREI8      = 25,
            FREI9      = 26,
            ENummer    = 27
        }
    }
}
