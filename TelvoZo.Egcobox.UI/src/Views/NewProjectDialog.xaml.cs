namespace TelvoZo.Egcobox.UI.Views
{
    using DevExpress.Xpf.Core;
    using System.Windows;

    /// <summary>
    /// Interaction logic for NewProjectDialog.xaml
    /// </summary>
    public partial class NewProjectDialog : DXWindow
    {
        public NewProjectDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Accepting makes ShowDialog return true; Cancel and the close box return false.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
