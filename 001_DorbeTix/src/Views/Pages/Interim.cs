using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

// PENDING: stands for the code-built view until its pieces are merged (FillCertificationInfoView: certification
// area). Its piece files are left out of the build in DorbeTix.csproj until then.
public partial class FillCertificationInfoView : UserControl { }
