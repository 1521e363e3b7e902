/*
 * Hosts the login, register and password-reset view models as tabs resolved from the app's service
 * container, and swaps CurrentContent among them. InitTabItem must fill TabItems before
 * InitBinding or any command runs, since they index it directly. ForgotPassword and Register
 * re-run InitBinding on the chosen view, while ReturnLogin, registered in the constructor as the
 * global return-to-login handler, only switches back.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DorbeTix.ViewModels.Controls;
using Microsoft.Extensions.DependencyInjection;
using DorbeTix.Logs;
using static System.Net.Mime.MediaTypeNames;

namespace DorbeTix.ViewModels.Pages
{
    public partial class SigninViewModel : ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;
        private readonly GlobalVariable _globalVariable;
        public SigninViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable)
        {
            _globalEvent = globalEvent; _globalVariable = globalVariable;
            _globalEvent.Bind_ReturnLoginCalk(ReturnLogin, true);
        }

        public override async Task InitTabItem()
        {
            await Task.Delay(1);
            // GetRequiredService throws if a view model is not registered. The commands rely on
            // the order: 0 login, 1 register, 2 reset.
            TabItems = new ObservableCollection<TabItemViewModel>
            {
                new TabItemViewModel { Header = "Login".GetLanguage(_globalVariable), Content = App.Host.Services.GetRequiredService<LogInViewModel>() },
                new TabItemViewModel { Header = "Register".GetLanguage(_globalVariable), Content = App.Host.Services.GetRequiredService<RegisterViewModel>() },
                new TabItemViewModel { Header = "Forgot_Password_Pure".GetLanguage(_globalVariable), Content = App.Host.Services.GetRequiredService<ResetPasswordViewModel>() }
            };
        }

        public override void InitBinding()
        {
            base.InitBinding();
            CurrentContent = TabItems[0].Content; CurrentContent?.InitBinding();
        }

        [RelayCommand]
        public void ForgotPassword()
        {
            CurrentContent = TabItems[2].Content; CurrentContent?.InitBinding();
        }

        [RelayCommand]
        public void Register()
        {
            CurrentContent = TabItems[1].Content; CurrentContent?.InitBinding();
        }

        [RelayCommand]
        public async Task ReturnLogin()
        {
            await Task.Delay(1);
            // No InitBinding call here, so the login view keeps its earlier state.
            CurrentContent = TabItems[0].Content;
        }

        [RelayCommand]
        public void Cancel()
        {
            _globalEvent.Exec_ViewSwitch(null, nameof(MainViewModel));
        }
    }
}
