namespace TelvoZo.Egcobox.UI.Views
{
    using DevExpress.Xpf.Core;
    using System.Windows;

    /// <summary>
    /// Interaction logic for NewPositionDialog.xaml
    /// </summary>
    public partial class NewPositionDialog : DXWindow
    {
        public NewPositionDialog()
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
