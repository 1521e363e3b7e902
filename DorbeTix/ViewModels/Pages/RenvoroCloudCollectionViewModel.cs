/*
 * Page with a single command that opens a fixed web address in the system's default handler;
 * UseShellExecute makes the operating system open the address instead of running it as a program.
 */
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;

namespace DorbeTix.ViewModels.Pages;
/// <summary>
/// 云采
/// </summary>
public partial class RenvoroCloudCollectionViewModel : ViewModelBase
{
    #region 构造函数
    public RenvoroCloudCollectionViewModel()
    {

    }
    #endregion

    #region 命令
    /// <summary>
    /// 跳转官网
    /// </summary>
    [RelayCommand]
    public void JumpToOfficial()
    {
        var psi = new ProcessStartInfo
        {
            FileName = "https://tool.vendor.example/",
            UseShellExecute = true
        };
        Process.Start(psi);
    }
    #endregion

}
