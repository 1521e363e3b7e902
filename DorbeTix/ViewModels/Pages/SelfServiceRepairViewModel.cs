/*
 * An empty page view model; it only inherits the base class's tab state.
 */
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Controls;
using DorbeTix.Views;

namespace DorbeTix.ViewModels.Pages
{
    public class SelfServiceRepairViewModel: ViewModelBase
    {
        public SelfServiceRepairViewModel()
        {
        }
    }
}
