/*
 * Data for one cloud print task as a row shows it. The status enum can be turned into text by
 * CloudPrintTaskStatusTextConverter, and both times may be null.
 */
using DorbeTix.Models.Enums;

namespace DorbeTix.ViewModels.Controls
{
    /// <summary>
    /// One print task of a cloud printer.
    /// </summary>
    public class CloudPrintTaskSingleViewModel : ViewModelBase
    {
        public int Id { get; set; }
        public string JobId { get; set; }
        public string DocumentName { get; set; }
        public CloudPrintTaskStatusEnum StatusMessage { get; set; }
        public DateTime? SubmitTime { get; set; }
        public DateTime? PrintTime { get; set; }
    }
}
