using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.ViewModels.Controls;

namespace DorbeTix.ViewModels.Pages
{
    /// <summary>
    /// The remote install service purchase page: the user pays by the WeChat code shown and confirms;
    /// Confirm asks the billing service whether the order is paid and says so.
    /// </summary>
    public partial class RemoteInstallServiceViewModel : ViewModelBase
    {
        private readonly GlobalVariable _globalVariable;
        private readonly PublicHelper _publicHelper;
        private bool _rememberPassword;

        /// <summary>
        /// The agreement check box (Pay_Agree_Prefix + User_Payment_Protocol).
        /// </summary>
        public bool RememberPassword { get => _rememberPassword; set => SetProperty(ref _rememberPassword, value); }

        public RemoteInstallServiceViewModel(GlobalVariable globalVariable, PublicHelper publicHelper)
        {
            _globalVariable = globalVariable;
            _publicHelper = publicHelper;
        }

        [RelayCommand]
        public async Task Confirm()
        {
            var paid = await HttpHelper.GetRemoteInstallPaid(SignInPublic.userId);
            await _publicHelper.Tipsshow((paid ? "Payment_Received" : "Payment_Unpaid").GetLanguage(_globalVariable));
        }
    }
}
