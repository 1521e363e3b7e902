/*
 * Holds one bindable flag, IsPersonAuthorize, which raises change notification through
 * SetProperty. Nothing in this class reads the flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorbeTix.ViewModels.Pages;

public class SelectCustomerTypeViewModel : ViewModelBase
{
    #region 属性

    private bool _isPersonAuthorize;
    public bool IsPersonAuthorize
    {
        get => _isPersonAuthorize;
        set => SetProperty(ref _isPersonAuthorize, value);
    }

    #endregion
    
    public SelectCustomerTypeViewModel()
    {
    }
}
