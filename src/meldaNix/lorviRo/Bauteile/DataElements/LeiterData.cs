/*
 * Stores the dimensions of one Leiter definition, including the BackBog values, and provides a
 * standard set. It draws itself through a Leiter built from these values.
 */
using System.Windows;

namespace meldaNix.lorviRo.Bauteile.DataElements
{
    public class LeiterData : BindingObject
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private double _PfostAbstand;
        public double PfostAbstand
        {
            get { return _PfostAbstand; }
            set { _PfostAbstand = value; }
        }

        private double _PfostHoehe;
        public double PfostHoehe
        {
            get { return _PfostHoehe; }
            set { _PfostHoehe = value; }
        }

        private double _SprossenAbstand;
        public double SprossenAbstand
        {
            get { return _SprossenAbstand; }
            set { _SprossenAbstand = value; }
        }

        private double _PfostenRad;
        public double PfostenRad
        {
            get { return _PfostenRad; }
            set { _PfostenRad = value; }
        }

        private double _SprossenRad;
        public double SprossenRad
        {
            get { return _SprossenRad; }
            set { _SprossenRad = value; }
        }

        private double _BackBogBeginn;
        public double BackBogBeginn
        {
            get { return _BackBogBeginn; }
            set { _BackBogBeginn = value; }
        }

        private double _BackBogAbstand;
        public double BackBogAbstand
        {
            get { return _BackBogAbstand; }
            set { _BackBogAbstand = value; }
        }

        private double _BackBogRad;
        public double BackBogRad
        {
            get { return _BackBogRad; }
            set { _BackBogRad = value; }
        }

        /// <summary>
        /// Used by the XML deserializer, which then fills the properties from the file.
        /// </summary>
        public LeiterData() : base() { }

        /// <summary>
        /// PartName is read from the "Leiter" resource key, so BindingObject.ResDic must be loaded
        /// first. PartImage is a relative icon path.
        /// </summary>
        public LeiterData(bool _CreateStandard)
            : base()
        {
            this.Name = "Leiter500";
            this.PfostAbstand = 500;
            this.PfostHoehe = 1100;
            this.SprossenAbstand = 280;
            this.PfostenRad = 24;
            this.SprossenRad = 13;
            this.BackBogBeginn = 3000;
            this.BackBogAbstand = 1500;
            this.BackBogRad = 350;
            this.PartName = BindingObject.ResDic["Leiter"].ToString();
            this.PartImage = @"Icons/mLeiter.png";
        }

        /// <summary>
        /// Geländer and Laufsteg draw with zeros and false. Here the X, Y and Z of the Leiter's
        /// Fusspunkt_2 are passed together with true, so placement follows that point rather than
        /// the origin. The selected railing is not used.
        /// </summary>
        public override void Draw(GeländerData _SelectedGeländer)
        {
            Leiter p_Leiter = new Leiter(this);
            if (p_Leiter != null)
                p_Leiter.Draw3DAsComplexBauteilByLength("LEITER", p_Leiter.Fusspunkt_2.X, p_Leiter.Fusspunkt_2.Y, p_Leiter.Fusspunkt_2.Z, true);
        }

    }
}
