namespace TelvoZo.Egcobox.UI.Views
{
    using DevExpress.Xpf.Core;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ProjectSettingsDialog.xaml
    /// </summary>
    public partial class ProjectSettingsDialog : DXWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectSettingsDialog"/> class.
        /// </summary>
        public ProjectSettingsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Accepting closes the window and makes ShowDialog return true. Setting DialogResult
        /// throws unless the window was shown with ShowDialog.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
