using System.Text.RegularExpressions;

namespace DorbeTix.Helpers
{
    public class PublicHelper
    {
        private readonly IGlobalEvent _globalEvent;

        public PublicHelper(IGlobalEvent globalEvent)
        {
            _globalEvent = globalEvent;
        }

        /// <summary>
        /// Shows message in the prompt overlay of the main window.
        /// </summary>
        public Task Tipsshow(string message)
        {
            return _globalEvent.Exec_PromptSwitch(true, message);
        }

        /// <summary>
        /// The model part of an installed driver's name: as ModelMatch, after dropping "-BTPrint" and
        /// turning "(203dpi)"/"(300dpi)" into "2"/"3", e.g. "DALNERIX N41 (203dpi)" gives "N412".
        /// </summary>
        public static string DriverMatch(string driverName)
        {
            return ModelMatch(driverName.Replace("-BTPrint", "").Replace("(203dpi)", "2").Replace("(300dpi)", "3"));
        }

        /// <summary>
        /// A model name without spaces, brand prefixes and parenthesised parts, e.g. "DALNERIX N41 (USB)" gives "N41".
        /// </summary>
        public static string ModelMatch(string model)
        {
            return Regex.Replace(model.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT", ""), @"\(.*?\)", string.Empty);
        }
    }
}
