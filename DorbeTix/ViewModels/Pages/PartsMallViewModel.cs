/*
 * An empty page view model that adds nothing to its base class.
 */
using DorbeTix.ViewModels.Controls;

namespace DorbeTix.ViewModels.Pages
{
    public class PartsMallViewModel: ViewModelBase
    {
        public PartsMallViewModel()
        {
        }
    }
}
