/*
 * Stores the step and Wangen dimensions of one Treppe definition and provides a standard set. It
 * draws itself as a Treppe that also takes the selected railing. Its own ObjectName and Name are
 * plain stored strings, serialized along with the other values.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace meldaNix.lorviRo.Bauteile.DataElements
{
    public class TreppeData : BindingObject
    {
        private string _ObjectName;
        public string ObjectName
        {
            get { return _ObjectName; }
            set { _ObjectName = value; }
        }
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private double _TreppeBreite;
        public double TreppeBreite
        {
            get { return _TreppeBreite; }
            set { _TreppeBreite = value; }
        }

        private double _StufenAbstand;
        public double StufenAbstand
        {
            get { return _StufenAbstand; }
            set { _StufenAbstand = value; }
        }

        private double _StufeHöhe;
        public double StufeHöhe
        {
            get { return _StufeHöhe; }
            set { _StufeHöhe = value; }
        }

        private double _StufeTiefe;
        public double StufeTiefe
        {
            get { return _StufeTiefe; }
            set { _StufeTiefe = value; }
        }

        private double _StufeÜberstand;
        public double StufeÜberstand
        {
            get { return _StufeÜberstand; }
            set { _StufeÜberstand = value; }
        }

        private double _WangenHöhe;
        public double WangenHöhe
        {
            get { return _WangenHöhe; }
            set { _WangenHöhe = value; }
        }

        private double _WangenDicke;
        public double WangenDicke
        {
            get { return _WangenDicke; }
            set { _WangenDicke = value; }
        }

        /// <summary>
        /// Both constructors assign Properties, but that only stores the list; reading Properties
        /// still rebuilds it by reflection each time.
        /// </summary>
        public TreppeData() : base() 
        {
            Properties = new List<Property>();
        }

        /// <summary>
        /// PartName is read from the "Treppe" resource key, so BindingObject.ResDic must be loaded
        /// first. ObjectName is left null.
        /// </summary>
        public TreppeData(bool _CreateStandard) : base() 
        {
            this.Name = "Treppe500";
            this.TreppeBreite = 500;
            this.StufenAbstand = 280;
            this.StufeHöhe = 13;
            this.StufeTiefe = 250;
            Properties = new List<Property>();
            this.WangenDicke = 20;
            this.WangenHöhe = 250;
            this.PartName = BindingObject.ResDic["Treppe"].ToString();
            this.PartImage = @"Icons/mTreppe.png";
        }

        /// <summary>
        /// Builds the Treppe with the selected railing and places it at the Treppe's own
        /// Fusspunkt_2 with the final flag true, as LeiterData does.
        /// </summary>
        public override void Draw(GeländerData _SelectedGeländer)
        {
            Treppe p_Treppe = new Treppe(this, _SelectedGeländer);
            if (p_Treppe != null)
                p_Treppe.Draw3DAsComplexBauteilByLength("TREPPE", p_Treppe.Fusspunkt_2.X, p_Treppe.Fusspunkt_2.Y, p_Treppe.Fusspunkt_2.Z, true);
        }

    }
}
