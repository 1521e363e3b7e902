/*
 * Hosts a two-tab page: tab 0 is the certification wizard and tab 1 is the cloud printer view,
 * both resolved from the app's service container. It listens to global sign-in and update events.
 * After refreshing the shared AuthorizeHelper.AuthorizeStatus, it shows the printer tab when the
 * status is 1 and, in SigninCheck, the certification tab otherwise. The status handlers index
 * TabItems directly, so they rely on InitTabItem having built both tabs first.
 */
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Logs;
using DorbeTix.ViewModels.Controls;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DorbeTix.ViewModels.Pages
{
    public class CloudPrinterViewModel : ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;
        private readonly LogHelper _logHelper;
        private readonly GlobalVariable _globalVariable;

        public ICommand SelectTabCommand { get; }

        public CloudPrinterViewModel(IGlobalEvent globalEvent, LogHelper logHelper, GlobalVariable globalVariable)
        {
            _globalEvent = globalEvent;
            _logHelper = logHelper;
            _globalVariable = globalVariable;

            // SelectTabCommand passes the clicked TabItemViewModel to OnSelectTab.
            SelectTabCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<TabItemViewModel>(OnSelectTab);

            // SigninCheckCalk answers both sign-in checks and update notices, while
            // _SigninCheckCalk answers the NofI notice.
            _globalEvent.Bind_SigninCheckCalk(SigninCheckCalk, true);
            _globalEvent.Bind_UpdateNotice(SigninCheckCalk, true);
            _globalEvent.Bind_NofIUpdateNotice(_SigninCheckCalk, true);
        }

        public override async Task InitTabItem()
        {
            await Task.Delay(1);
            TabItems = new System.Collections.ObjectModel.ObservableCollection<TabItemViewModel>
            {
                new TabItemViewModel
                {
                    Header = "Fill_Certification_Info".GetLanguage(_globalVariable),
                    Content = App.Host.Services.GetRequiredService<AuthorizeCertificationViewModel>()
                },
                new TabItemViewModel
                {
                    Header = "Cloud_Printer".GetLanguage(_globalVariable),
                    Content = App.Host.Services.GetRequiredService<AddCloudPrinterViewModel>()
                }
            };
            // 初始化各标签页内容
            foreach (var tabItem in TabItems)
            {
                // Each tab's InitTabItem is started without being awaited, so its setup may still
                // be running when the first tab is bound below.
                _ = tabItem.Content?.InitTabItem();
            }
            // 确保设置第一个标签页为选中状态
            if (TabItems.Count > 0 && CurrentContent == null)
            {
                // With nothing shown yet, the certification tab becomes the selected, shown and
                // bound content.
                TabItems[0].IsSelected = true;
                CurrentContent = TabItems[0].Content;
                CurrentFunctionButton = TabItems[0].FunctionButton;
                CurrentContent?.InitBinding();
            }
            else
            {
                // Content is already present, so SelectShownTab handles the selection instead of
                // resetting it to the first tab.
                SelectShownTab();
            }
        }

        public override void InitBinding()
        {
            base.InitBinding();
        }
        /// <summary>
        /// Refreshes the status, keeping the previous one when the login call returns null. It then
        /// defers to SigninCheck, which queries the login again.
        /// </summary>
        public async Task SigninCheckCalk()
        {
            await Task.Delay(1);
            var member = await AuthorizeHelper.AuthorizedLoginAsync(SignInPublic.userId, SignInPublic.token);
            if(member != null)
            {
                AuthorizeHelper.AuthorizeStatus = member;
            }
            await SigninCheck();
        }

        /// <summary>
        /// Same refresh as SigninCheck, but it only ever switches to the printer tab. For any
        /// status other than 1, the current content stays as it is.
        /// </summary>
        public async Task _SigninCheckCalk()
        {
            var member = await AuthorizeHelper.AuthorizedLoginAsync(SignInPublic.userId, SignInPublic.token);
            if (member != null)
            {
                AuthorizeHelper.AuthorizeStatus = member;
            }

            if (AuthorizeHelper.AuthorizeStatus != null)
            {
                if (AuthorizeHelper.AuthorizeStatus?.status == 1)
                {
                    CurrentContent = TabItems[1].Content;
                    CurrentContent?.InitBinding();
                    _globalEvent.Exec_AddCloudPrinterCompleteCheck();
                }
            }
        }


        /// <summary>
        /// Status 1 shows and binds the printer tab and raises the add-printer completion check. A
        /// missing status or any other value falls back to binding the certification tab.
        /// </summary>
        public async Task SigninCheck()
        {
            var member = await AuthorizeHelper.AuthorizedLoginAsync(SignInPublic.userId, SignInPublic.token);
            if (member != null)
            {
                AuthorizeHelper.AuthorizeStatus = member;
            }
            if (AuthorizeHelper.AuthorizeStatus != null)
            {
                if (AuthorizeHelper.AuthorizeStatus?.status == 1)
                {
                    CurrentContent = TabItems[1].Content;
                    CurrentContent?.InitBinding();
                    _globalEvent.Exec_AddCloudPrinterCompleteCheck();
                    return;
                }
            }
            CurrentContent = TabItems[0].Content;
            CurrentContent?.InitBinding();
        }
    }
}
