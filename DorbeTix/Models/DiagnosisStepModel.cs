/*
 * Bindable state for one step of a diagnosis run: a label, position, state (starting at Wait) and
 * message. Exec holds the async work, which reports back through a StepResult carrying a success
 * flag and a message that defaults to empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading.Tasks;
using DorbeTix.Models.Enums;

namespace DorbeTix.Models
{
    public class DiagnosisStepModel : ObservableObject
    {
        string _displayName;

        string _message;

        int _index;

        /// <summary>
        /// Each instance gets a fresh identifier; the "N" format gives 32 hex digits with no
        /// hyphens.
        /// </summary>
        public string Guid { get; set; } = System.Guid.NewGuid().ToString("N");

        private DiagnosisStepStateEnum _state = DiagnosisStepStateEnum.Wait;


        public Func<ValueTask<StepResult>> Exec;

        public DiagnosisStepModel(string displayName, int index = 0)
        {
            DisplayName = displayName;
            Index = index;
        }

        public string DisplayName
        {
            get => _displayName;
            // This setter raises no change notification, unlike Message, State and Index.
            set { _displayName = value; }
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public DiagnosisStepStateEnum State
        {
            get => _state;
            set { SetProperty(ref _state, value); }
        }

        public int Index
        {
            get => _index;
            set { SetProperty(ref _index, value); }
        }
    }

    public class StepResult
    {
        public StepResult(bool result, string msg = "")
        {
            Result = result;
            Msg = msg;
        }

        public bool Result { get; set; }

        public string Msg { get; set; }
    }
}
