/*
 * A WPF panel that loads a set of part definitions from a file, shows them as four grouped lists,
 * and lets the user open, save, refresh, add, delete and draw entries. Language and Datas are
 * static, so they are shared by every instance, and Language must be set before construction to
 * choose the resource dictionary. Each reload, add or delete rebuilds the group list and rebinds
 * it to lstItems. Selecting a GeländerData item stores it in BindingObject.GewähltesGeländer,
 * which each Draw button passes to its own item.
 */
using System.Collections.Generic;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using meldaNix.lorviRo.Bauteile.DataElements;
using meldaNix.pxRegistry;
using frmsExtensions;
using System.Reflection;

namespace meldaNix.lorviRo.Bauteile.UI
{
    /// <summary>
    /// Interaktionslogik für PartsPanelControl.xaml
    /// </summary>
    public partial class PartsPanelControl : System.Windows.Controls.UserControl
    {
        public static meldaNix.lorviRo.Bauteile.DataElements.Datas Datas;
        public static string Language;
        private List<BindingHelper> _Items;
        
        

        public PartsPanelControl(PX_RegistryRead _reg)
        {
            InitializeComponent();
            // Any Language other than these two values leaves BindingObject.ResDic unchanged.
            if (Language == "de-DE")
            {
                BindingObject.ResDic = this.Resources.MergedDictionaries[0];
            }
            if (Language == "en-US")
            {
                BindingObject.ResDic = this.Resources.MergedDictionaries[1];
            }

            Datas = Datas.Load(_reg.TREPPEDATASFILE);
            _Items = new List<BindingHelper>();
            // This replaces the empty list created on the previous line.
            _Items = AddPartCollections();
            lstItems.DataContext = _Items;
        }



        private void btn_OpenXML_Click(object sender, RoutedEventArgs e)
        {
            string _file = StandardDialogs.dtOpenFileDialog(Assembly.GetExecutingAssembly(),StandardFileExtensions.XMLDatei, "");
            // Nothing is reloaded when the dialog returns null or an empty string.
            if (_file != null && _file != "")
            {

                Datas = Datas.Load(_file);
                _Items = new List<BindingHelper>();
                _Items = AddPartCollections();
                lstItems.DataContext = _Items;
            }
        }

        private void btn_SaveXML_Click(object sender, RoutedEventArgs e)
        {
            Datas.Save();
        }

        private void btn_SaveAsXML_Click(object sender, RoutedEventArgs e)
        {

            string _file = StandardDialogs.dtSaveFileDialog(Assembly.GetExecutingAssembly(), StandardFileExtensions.XMLDatei, "");
            if (_file != "")
            {
                Datas.SaveAs(_file);
            }
        }

        private void btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            // This reads Datas.CurrentFileName again and rebuilds the groups from the result.
            Datas = Datas.Load(Datas.CurrentFileName);
            _Items = AddPartCollections();
            lstItems.DataContext = _Items;
        }

        //Schaltflächen je Bauteildefinition (Vorlage in PartsPanelControl.xaml)
        private void btn_Draw_Click(object sender, RoutedEventArgs e)
        {
            ((BindingObject)((FrameworkElement)sender).DataContext).Draw(BindingObject.GewähltesGeländer);
        }

        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            // This creates a new object of the clicked item's runtime type through a constructor
            // that takes a single bool argument. CreateInstance throws if that type has no such
            // constructor.
            Datas.Add(System.Activator.CreateInstance(((FrameworkElement)sender).DataContext.GetType(), new object[] { true }));
            _Items = AddPartCollections();
            lstItems.DataContext = _Items;
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            Datas.Remove(((FrameworkElement)sender).DataContext);
            _Items = AddPartCollections();
            lstItems.DataContext = _Items;
        }

        private void lst_Part_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only GeländerData items change the stored selection. Other item types are ignored.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is GeländerData)
                BindingObject.GewähltesGeländer = (GeländerData)e.AddedItems[0];
        }

        private List<BindingHelper> AddPartCollections()
        {
            // Every rebuild resets the selection to the first railing definition, or to null if
            // there is none, so any earlier choice is lost.
            BindingObject.GewähltesGeländer = System.Linq.Enumerable.FirstOrDefault(Datas.GeländerDefinitions);
            // The order of these four entries sets the order of the groups on screen.
            return new List<BindingHelper>()
            {
                new BindingHelper(Datas.LeiterDefinitions),
                new BindingHelper(Datas.TreppeDefinitions),
                new BindingHelper(Datas.LaufStegDefinitions),
                new BindingHelper(Datas.GeländerDefinitions)
            };
        }
    }



}
