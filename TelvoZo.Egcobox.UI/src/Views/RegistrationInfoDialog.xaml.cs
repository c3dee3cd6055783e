/*
 * Code-behind for a registration prompt: the two buttons return true or false through
 * DialogResult, and every close, including button-triggered ones, runs the view model's
 * trial-version command when it can execute.
 */
namespace TelvoZo.Egcobox.UI.Views
{
    using System.ComponentModel;
    using System.Windows;
    using DevExpress.Xpf.Core;
    using TelvoZo.Egcobox.UI.ViewModels;

    /// <summary>
    /// Interaction logic for RegistrationInfoDialog.xaml
    /// </summary>
    public partial class RegistrationInfoDialog : DXWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationInfoDialog"/> class.
        /// </summary>
        public RegistrationInfoDialog()
        {
            InitializeComponent();
        }

        private void btnRegisterNow_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, which raises
            // Closing.
            this.DialogResult = true;
        }

        private void btnRegisterLater_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void DXWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var vm = this.DataContext as RegistrationInfoDialogViewModel;

            // Runs on every close path, so CanExecute alone decides whether trial mode applies.
            if (vm.UseAsTrialVersionCommand.CanExecute(null))
            {
                vm.UseAsTrialVersionCommand.Execute(null);
            }
        }
    }
}
