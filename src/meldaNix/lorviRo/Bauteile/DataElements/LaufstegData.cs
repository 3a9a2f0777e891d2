/*
 * Stores the width and Wangen dimensions of one Laufsteg definition and provides standard values.
 * It draws itself as a Bühne that also takes the selected railing.
 */
using System.Windows;

namespace meldaNix.lorviRo.Bauteile.DataElements
{
    public class LaufstegData : BindingObject
    {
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

        private double _WangeHöhe;
        public double WangenHöhe
        {
            get { return _WangeHöhe; }
            set { _WangeHöhe = value; }
        }

        private double _WangenDicke;
        public double WangenDicke
        {
            get { return _WangenDicke; }
            set { _WangenDicke = value; }
        }

        public LaufstegData() : base() { }

        /// <summary>
        /// PartName comes from the "Podest" resource key, so ResDic must be loaded before this
        /// constructor runs.
        /// </summary>
        public LaufstegData(bool _CreateStandard)
            : base()
        {
            this.Name = "Steg500";
            this.TreppeBreite = 500;
            this.WangenHöhe = 200;
            this.WangenDicke = 20;
            this.PartName = BindingObject.ResDic["Podest"].ToString();
            this.PartImage = @"Icons/mLaufsteg.png";
        }

        /// <summary>
        /// The selected railing is handed to the Bühne, and the result is placed at the origin
        /// under the label LAUFSTEG.
        /// </summary>
        public override void Draw(GeländerData _SelectedGeländer)
        {
            Bühne p_Laufsteg = new Bühne(this, _SelectedGeländer);
            if (p_Laufsteg != null)
                p_Laufsteg.Draw3DAsComplexBauteilByLength("LAUFSTEG", 0, 0, 0, false);
        }

    }
}
