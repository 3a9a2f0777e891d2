/*
 * Stores the dimensions of one Geländer definition as serializable properties and supplies a
 * standard set for new configurations. It draws itself by building a Geländer from these values.
 */
using System.Windows;

namespace meldaNix.lorviRo.Bauteile.DataElements
{
    public class GeländerData : BindingObject
    {
        private string _Name;
        /// <summary>
        /// Declared again here, so through a GeländerData reference Name returns the stored text
        /// instead of the base class's resource lookup.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private double _Pfosten_Radius;
        public double Pfosten_Radius
        {
            get { return _Pfosten_Radius; }
            set { _Pfosten_Radius = value; }
        }

        private double _Pfosten_MaxAbstand;
        public double Pfosten_MaxAbstand
        {
            get { return _Pfosten_MaxAbstand; }
            set { _Pfosten_MaxAbstand = value; }
        }

        private double _Handlauf_Radius;
        public double Handlauf_Radius
        {
            get { return _Handlauf_Radius; }
            set { _Handlauf_Radius = value; }
        }

        private double _Knielauf_Radius;
        public double Knielauf_Radius
        {
            get { return _Knielauf_Radius; }
            set { _Knielauf_Radius = value; }
        }

        private int _Knielauf_Anzahl;
        public int Knielauf_Anzahl
        {
            get { return _Knielauf_Anzahl; }
            set { _Knielauf_Anzahl = value; }
        }

        private double _Höhe;
        public double Höhe
        {
            get { return _Höhe; }
            set { _Höhe = value; }
        }

        /// <summary>
        /// Used by the XML deserializer, which then fills the properties from the file.
        /// </summary>
        public GeländerData() : base() { }

        /// <summary>
        /// These are the standard values. PartName is read from BindingObject.ResDic, which must
        /// already be loaded and contain the key "Geländer".
        /// </summary>
        public GeländerData(bool _CreateStandard)
            : base()
        {
            this.Name = "Geländer 1.100 (Standard)";
            this.Pfosten_MaxAbstand = 1500;
            this.Pfosten_Radius = 24;
            this.Handlauf_Radius = 24;
            this.Knielauf_Radius = 13;
            this.Knielauf_Anzahl = 1;
            this.Höhe = 1100;
            this.PartName = BindingObject.ResDic["Geländer"].ToString();
            this.PartImage = @"Icons/mGeländer.png";
        }

        /// <summary>
        /// Draws at the origin under the label GELÄNDER with the final flag false. The railing
        /// argument is not passed on, since this object is itself the railing.
        /// </summary>
        public override void Draw(GeländerData _SelectedGeländer)
        {
            Geländer p_Geländer = new Geländer(this);
            if (p_Geländer != null)
                p_Geländer.Draw3DAsComplexBauteilByLength("GELÄNDER", 0, 0, 0, false);
        }

    }
}
