namespace TelvoZo.Egcobox.UI.Views
{
    using DevExpress.Xpf.Core;
    using System.Windows;

    /// <summary>
    /// Interaction logic for UpdateInfoDialog.xaml
    /// </summary>
    public partial class UpdateInfoDialog : DXWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateInfoDialog"/> class.
        /// </summary>
        public UpdateInfoDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ShowDialog returns true only when Update is pressed.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
