namespace TelvoZo.Egcobox.UI.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpf.Core;

    /// <summary>
    /// Interaction logic for RegistrationDialog.xaml
    /// </summary>
    public partial class RegistrationDialog : DXWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationDialog"/> class.
        /// </summary>
        public RegistrationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finishing closes the dialog and makes ShowDialog return true. This only works when the
        /// window was shown modally.
        /// </summary>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
