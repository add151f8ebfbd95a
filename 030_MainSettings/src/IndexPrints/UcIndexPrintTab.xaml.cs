/*
 * A tab for one index print layout. ViewData is the IndexPrintViewData declared in the control's
 * resources, and IndexPrintTabViewData fills HeaderName and IndexPrintSetting after creating the
 * tab.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using OMInterfaces.IndexPrint;


namespace MainSettings.IndexPrints
{
    public partial class UcIndexPrintTab : UserControl
    {
        public IndexPrintViewData ViewData;
        
        public UcIndexPrintTab()
        {
            InitializeComponent();
#pragma warning disable 219
            ViewData = Resources["IndexPrintViewData"] as IndexPrintViewData;
#pragma warning restore 219
        }

        public string HeaderName
        {
            get;
            set;
        }

        public IndexPrintSetting IndexPrintSetting
        {
            get;
            set;
        }
    }
}
