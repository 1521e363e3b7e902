/*
 * Code-behind for an Avalonia user control whose constructor just loads its XAML-declared layout.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace DorbeTix.Views.Forms
{
    /// <summary>
    /// CloudPrintJobListView
    /// </summary>
    public partial class CloudPrintJobListView : UserControl
    {
        /// <summary>
        /// CloudPrintJobListView
        /// </summary>
        public CloudPrintJobListView()
        {
            // Named XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}
