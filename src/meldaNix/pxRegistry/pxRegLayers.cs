/*
 * Models numbered layers with a color, name and description, and a list of them. The list's
 * setters find a layer by number and create it on first use, so the layer they change always ends
 * up in the list. Unless a color is passed, constructors use -14247680. Most build the description
 * from "Leitungslayer " and the number padded to two digits.
 */
using System.Collections.Generic;

namespace meldaNix.pxRegistry
{
    public class PX_RegLayer
    {
        private int _Nummer;
        private int _Color;
        private string _Name;
        private string _Description;

        public int Nummer
        {
            get { return _Nummer; }
            set { _Nummer = value; }
        }

        public int Color
        {
            get { return _Color; }
            set { _Color = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        /// <summary>
        /// This constructor uses number 0 with description "Leitungslayer 0" and name "L-01", set
        /// directly rather than derived from the number.
        /// </summary>
        public PX_RegLayer()
        {
            _Nummer = 0;
            _Color = -14247680;
            _Description = "Leitungslayer 0";
            _Name = "L-01";
        }

        /// <summary>
        /// The name stays empty; for example, 3 gives description "Leitungslayer 03", while 123
        /// gives "Leitungslayer 123" because "00" only pads to at least two digits.
        /// </summary>
        public PX_RegLayer(int _No)
        {
            _Nummer = _No;
            _Color = -14247680;
            _Description = "Leitungslayer " + _No.ToString("00");
            _Name = "";
        }

        /// <summary>
        /// The name is the prefix plus the padded number, so prefix "L-" with 7 gives "L-07".
        /// </summary>
        public PX_RegLayer(int _No, string _Prefix)
        {
            _Nummer = _No;
            _Color = -14247680;
            _Description = "Leitungslayer " + _No.ToString("00");
            _Name = _Prefix + _No.ToString("00");
        }

        public PX_RegLayer(int _No, string _Prefix, int _col)
        {
            _Nummer = _No;
            _Color = _col;
            _Description = "Leitungslayer " + _No.ToString("00");
            _Name = _Prefix + _No.ToString("00");
        }

        public PX_RegLayer(int _No, string _Bezeichnung, int _col, string _descr)
        {
            _Nummer = _No;
            _Color = _col;
            _Description = _descr;
            _Name = _Bezeichnung;
        }
    }

    public class PX_RegLayers : List<PX_RegLayer>
    {  
        public PX_RegLayers()
        {

        }

        /// <summary>
        /// Appends without checking for an existing layer with this number, so the list can hold
        /// duplicates.
        /// </summary>
        public void AddLayer(int _No)
        {
            this.Add(new PX_RegLayer(_No));
        }

        public void SetLayerName(int _No, string _Name)
        {
            PX_RegLayer m = this.GetOrCreateLayerByNummer(_No);
            m.Name = _Name;
        }

        public void SetLayerColor(int _No, int _col)
        {
            PX_RegLayer m = this.GetOrCreateLayerByNummer(_No);
            m.Color = _col;
        }

        public void SetLayerDescription(int _No, string _decr)
        {
            PX_RegLayer m = this.GetOrCreateLayerByNummer(_No);
            m.Description = _decr;
        }

        /// <summary>
        /// Linear search that returns the first layer in list order with this number. If none
        /// matches, it appends a new layer with an empty name and the default color to the end.
        /// </summary>
        public PX_RegLayer GetOrCreateLayerByNummer(int _No)
        {
            foreach (PX_RegLayer l in this)
            {
                if (l.Nummer == _No)
                {
                    return l;
                }
            }

            PX_RegLayer m = new PX_RegLayer(_No);
            this.Add(m);

            return m;
        }
    }
}
