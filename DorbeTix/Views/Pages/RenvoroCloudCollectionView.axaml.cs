/*
 * Avalonia page code-behind whose constructor only loads the paired AXAML layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class RenvoroCloudCollectionView : UserControl
{
    public RenvoroCloudCollectionView()
    {
        InitializeComponent();
    }
}
