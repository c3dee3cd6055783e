using System;
using System.Windows.Input;
using System.Xml.Linq;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// The registration form. Finish sends it to the licence server named in the settings and
    /// stores an activation only when the server grants one.
    /// </summary>
    public class RegistrationDialogViewModel : ViewModelBase
    {
        private string message;

        public RegistrationDialogViewModel()
        {
            FinishCommand = new RelayCommand(p => Finish());
        }

        public string Name { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// The server's answer, or why it could not be asked.
        /// </summary>
        public string Message
        {
            get { return message; }
            private set { SetProperty(ref message, value); }
        }

        public ICommand FinishCommand { get; }

        /// <summary>
        /// The server answers e.g. &lt;registrationResponse granted="true" activation="..." /&gt;.
        /// </summary>
        public bool Finish()
        {
            string query = string.Format("name={0}&company={1}&email={2}&serial={3}",
                Uri.EscapeDataString(Name ?? ""), Uri.EscapeDataString(Company ?? ""),
                Uri.EscapeDataString(Email ?? ""), Uri.EscapeDataString(SerialNumber ?? ""));
            XElement answer;
            try
            {
                answer = ProgramSettings.AskLicenceServer(query);
            }
            catch (Exception ex)
            {
                Message = "The licence server could not be reached: " + ex.Message;
                return false;
            }
            string activation = (string)answer.Attribute("activation");
            if ((bool?)answer.Attribute("granted") != true || string.IsNullOrEmpty(activation))
            {
                Message = (string)answer.Attribute("message") ?? "The registration was refused.";
                return false;
            }
            ProgramSettings.Change(s => s.Activation = activation);
            Message = "The program is activated.";
            return true;
        }
    }
}
