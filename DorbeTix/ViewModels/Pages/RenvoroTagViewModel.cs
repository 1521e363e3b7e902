/*
 * Page with a single command that starts the system's default handler for a fixed web address,
 * relying on UseShellExecute so the address is opened rather than run as a program.
 */
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;

namespace DorbeTix.ViewModels.Pages;
/// <summary>
/// 条码云标签
/// </summary>
public partial class RenvoroTagViewModel : ViewModelBase
{
    #region 构造函数
    public RenvoroTagViewModel()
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
            FileName = "https://hm.vendor.example/",
            UseShellExecute = true
        };
        Process.Start(psi);
    }
    #endregion

}
