/*
 * Stateless value converters for the views. Each maps one bound value, or a pair, to the text,
 * flag, brush or mask character a control shows. Texts go through ConverterBrushes.Text, and
 * brushes are the shared instances in ConverterBrushes, so every view paints a given state the
 * same way. Each enum-to-flag converter compares against one enum member, which lets a view show
 * exactly one of several panels per state.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using DorbeTix.Models.Enums;

namespace DorbeTix.Helpers.Converters
{
    // The converters the views declare. Texts come from the loaded language (Localizer), colours are
    // the blue and grey the views use for active and inactive parts.
    internal static class ConverterBrushes
    {
        /// <summary>
        /// Created once and shared by every converter below instead of being built per conversion.
        /// </summary>
        public static readonly IBrush Active = new SolidColorBrush(Color.Parse("#FF3F80F1"));
        public static readonly IBrush Inactive = new SolidColorBrush(Color.Parse("#FFB0B7C3"));
        /// <summary>
        /// Used here for a print task in the Error state.
        /// </summary>
        public static readonly IBrush Failed = new SolidColorBrush(Color.Parse("#FFF15A3F"));

        /// <summary>
        /// Falls back to the key itself when there is no Localizer instance or the lookup gives
        /// null, so a view always gets some text.
        /// </summary>
        public static string Text(string key) => Localizer.Localizer.Instance?[key] ?? key;
    }

    /// <summary>The model name as a row shows it.</summary>
    public class ModelTextConverter : FuncValueConverter<string?, string>
    {
        /// <summary>
        /// Null becomes an empty string and surrounding spaces are dropped, e.g. " X1 " shows as
        /// "X1".
        /// </summary>
        public ModelTextConverter() : base(model => model?.Trim() ?? "") { }
    }

    public class InstallTextConverter : FuncValueConverter<InstallStatusEnum, string>
    {
        /// <summary>
        /// Installed and Installing have their own keys. NotInstalled and any other value fall
        /// through to the "Install" key.
        /// </summary>
        public InstallTextConverter() : base(status => ConverterBrushes.Text(status switch
        {
            InstallStatusEnum.Installed => "Installed",
            InstallStatusEnum.Installing => "Installing_Please_Wait",
            _ => "Install"
        }))
        { }
    }

    public class InstalledShowConverter : FuncValueConverter<InstallStatusEnum, bool>
    {
        public InstalledShowConverter() : base(status => status == InstallStatusEnum.Installed) { }
    }

    public class NotInstalledShowConverter : FuncValueConverter<InstallStatusEnum, bool>
    {
        public NotInstalledShowConverter() : base(status => status == InstallStatusEnum.NotInstalled) { }
    }

    public class InstallingShowConverter : FuncValueConverter<InstallStatusEnum, bool>
    {
        public InstallingShowConverter() : base(status => status == InstallStatusEnum.Installing) { }
    }

    public class ConnectStatusShowConverter : FuncValueConverter<ConnectStatusEnum, bool>
    {
        public ConnectStatusShowConverter() : base(status => status == ConnectStatusEnum.Connected) { }
    }

    public class DisconnectedStatusShowConverter : FuncValueConverter<ConnectStatusEnum, bool>
    {
        public DisconnectedStatusShowConverter() : base(status => status == ConnectStatusEnum.Disconnected) { }
    }

    /// <summary>A row's printer actions work once its printer is connected and its driver installed.</summary>
    public class ConnectEnabledShowConverter : FuncMultiValueConverter<object?, bool>
    {
        public ConnectEnabledShowConverter() : base(values => IsEnabled(values)) { }

        /// <summary>
        /// Expects the multi-binding's two values in order: connect status, then install status.
        /// Any other count or order, or an unset value, yields false; e.g. [Connected, Installing]
        /// gives false.
        /// </summary>
        internal static bool IsEnabled(IEnumerable<object?> values)
        {
            var list = values.ToList();
            return list.Count == 2 && list[0] is ConnectStatusEnum.Connected && list[1] is InstallStatusEnum.Installed;
        }
    }

    public class ConnectEnabledColorConverter : FuncMultiValueConverter<object?, IBrush>
    {
        /// <summary>
        /// Shares IsEnabled with the visibility converter, so a row's colour and enabled state
        /// never disagree.
        /// </summary>
        public ConnectEnabledColorConverter() : base(values => ConnectEnabledShowConverter.IsEnabled(values) ? ConverterBrushes.Active : ConverterBrushes.Inactive) { }
    }

    public class CountToBooleanConverter : FuncValueConverter<int, bool>
    {
        /// <summary>
        /// Zero or a negative count gives false.
        /// </summary>
        public CountToBooleanConverter() : base(count => count > 0) { }
    }

    /// <summary>A length, times the numeric parameter when one is given.</summary>
    public class ScaleConverter : FuncValueConverter<double, object?, double>
    {
        /// <summary>
        /// Without a parameter the value passes through unchanged. A parameter such as the text
        /// "1.5" is read with invariant culture, so 20 becomes 30 whatever the system's decimal
        /// separator.
        /// </summary>
        public ScaleConverter() : base((value, scale) => scale is null ? value : value * System.Convert.ToDouble(scale, System.Globalization.CultureInfo.InvariantCulture)) { }
    }

    public class ButtonEnabledColorConverter : FuncValueConverter<bool, IBrush>
    {
        public ButtonEnabledColorConverter() : base(enabled => enabled ? ConverterBrushes.Active : ConverterBrushes.Inactive) { }
    }

    /// <summary>No mask while the password is shown, dots otherwise.</summary>
    public class BoolToPasswordCharConverter : FuncValueConverter<bool, char>
    {
        public BoolToPasswordCharConverter() : base(visible => visible ? '\0' : '●') { }
    }

    /// <summary>Step n is highlighted once the wizard has reached it.</summary>
    public class StepBackgroundConverter : FuncValueConverter<int, object?, IBrush>
    {
        /// <summary>
        /// The step parameter goes through Convert.ToInt32, so a text parameter "2" works and a
        /// null one counts as 0. With current step 3, steps 1 to 3 are Active and step 4 is
        /// Inactive.
        /// </summary>
        public StepBackgroundConverter() : base((currentStep, step) => currentStep >= System.Convert.ToInt32(step) ? ConverterBrushes.Active : ConverterBrushes.Inactive) { }
    }

    /// <summary>A finished step shows a tick, the others their number.</summary>
    public class StepTextConverter : FuncValueConverter<bool, object?, string>
    {
        /// <summary>
        /// An unfinished step shows its parameter as text, or nothing when there is no parameter.
        /// </summary>
        public StepTextConverter() : base((completed, step) => completed ? "✓" : step?.ToString() ?? "") { }
    }

    public class CertificationTypeConverter : FuncValueConverter<bool, string>
    {
        public CertificationTypeConverter() : base(isPerson => ConverterBrushes.Text(isPerson ? "Individual_User" : "Enterprise_User")) { }
    }

    public class PrintTaskStatusTextConverter : FuncValueConverter<PrintTaskStatusEnum, string>
    {
        /// <summary>
        /// The key is built from the enum member's name, e.g. Paused gives "PrintTask_Paused", so
        /// each status needs a matching language entry or the key itself shows.
        /// </summary>
        public PrintTaskStatusTextConverter() : base(status => ConverterBrushes.Text("PrintTask_" + status)) { }
    }

    public class PrintTaskStatusColorConverter : FuncValueConverter<PrintTaskStatusEnum, IBrush>
    {
        /// <summary>
        /// Error is checked first, Printing is Active, and every other status is Inactive.
        /// </summary>
        public PrintTaskStatusColorConverter() : base(status => status == PrintTaskStatusEnum.Error ? ConverterBrushes.Failed : status == PrintTaskStatusEnum.Printing ? ConverterBrushes.Active : ConverterBrushes.Inactive) { }
    }

    public class PrintTaskButtonTextConverter : FuncValueConverter<PrintTaskStatusEnum, string>
    {
        /// <summary>
        /// The button offers the opposite action: a paused task shows Resume, any other status
        /// shows Pause.
        /// </summary>
        public PrintTaskButtonTextConverter() : base(status => ConverterBrushes.Text(status == PrintTaskStatusEnum.Paused ? "PrintJob_Resume" : "PrintJob_Pause")) { }
    }

    public class PrintTaskButtonColorConverter : FuncValueConverter<PrintTaskStatusEnum, IBrush>
    {
        public PrintTaskButtonColorConverter() : base(status => status == PrintTaskStatusEnum.Paused ? ConverterBrushes.Inactive : ConverterBrushes.Active) { }
    }

    public class CloudPrintTaskStatusTextConverter : FuncValueConverter<CloudPrintTaskStatusEnum, string>
    {
        /// <summary>
        /// Same key scheme as print tasks, with the "CloudPrintTask_" prefix.
        /// </summary>
        public CloudPrintTaskStatusTextConverter() : base(status => ConverterBrushes.Text("CloudPrintTask_" + status)) { }
    }
}
