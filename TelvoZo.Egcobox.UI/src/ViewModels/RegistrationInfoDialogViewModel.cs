using System;
using System.Windows.Input;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// The licence state, worked out from the program's settings on every read: activated when the
    /// licence server granted an activation, in the trial for a fixed number of days after the
    /// trial was started. A trial can be started only once.
    /// </summary>
    public class RegistrationInfoDialogViewModel
    {
        public const int TrialDays = 30;

        public RegistrationInfoDialogViewModel()
        {
            UseAsTrialVersionCommand = new RelayCommand(
                p => ProgramSettings.Change(s => s.TrialStart = s.TrialStart ?? DateTime.UtcNow),
                p => ProgramSettings.Load().TrialStart == null);
        }

        /// <summary>
        /// The stored activation counts only while the licence server confirms it, so no edit of
        /// the settings file activates the program.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                string activation = ProgramSettings.Load().Activation;
                if (string.IsNullOrEmpty(activation))
                {
                    return false;
                }
                try
                {
                    return (bool?)ProgramSettings.AskLicenceServer("activation=" + Uri.EscapeDataString(activation)).Attribute("granted") == true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsInTrialPeriod
        {
            get
            {
                DateTime? start = ProgramSettings.Load().TrialStart?.ToUniversalTime();
                DateTime now = DateTime.UtcNow;
                return start <= now && now < start.Value.AddDays(TrialDays);
            }
        }

        public ICommand UseAsTrialVersionCommand { get; }
    }
}
