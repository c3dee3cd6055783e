namespace TelvoZo.Egcobox.UI.Views
{
    using DevExpress.Xpf.Core;
    using System.Windows;

    /// <summary>
    /// Interaction logic for SurveyDialog.xaml
    /// </summary>
    public partial class SurveyDialog : DXWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyDialog"/> class.
        /// </summary>
        public SurveyDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// None of these buttons sets DialogResult, so the caller gets the same result for each.
        /// Close also works when the window is shown modelessly.
        /// </summary>
        private void btnLater_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
