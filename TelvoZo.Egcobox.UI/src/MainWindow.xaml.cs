/*
 * Serves as the WPF shell for a DevExpress ribbon window, turning view-model events into dialogs,
 * message boxes and file pickers. Each handler writes the user's answer back into the event
 * arguments, such as FileName, DoCreate, ApplyChanges, DoSave or DoAction. Window closing and
 * view-model exit requests are routed through each other using the vmInitiatedExit and isClosing
 * flags, so either side can start the exit. The first activation runs a one-time registration
 * check and then an update check, and either can close the window.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Ribbon;
using TelvoZo.Egcobox.Entities;
using TelvoZo.Egcobox.UI.ViewModels;
using TelvoZo.Egcobox.UI.Views;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace TelvoZo.Egcobox.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DXRibbonWindow
    {
        /// <summary>
        /// Set once in the constructor and used as the DataContext; every view-model event below is
        /// subscribed on this instance.
        /// </summary>
        private MainViewModel mainViewModel;
        /// <summary>
        /// Becomes true once the view model raises Closing; it is never reset, so later Closing
        /// events of the window skip the exit command.
        /// </summary>
        private bool vmInitiatedExit;
        /// <summary>
        /// True only while DXRibbonWindow_Closing runs, so HandleCloseRequest does not call Close
        /// again from inside a close that is already in progress.
        /// </summary>
        private bool isClosing;
        /// <summary>
        /// Guards DXRibbonWindow_Activated, which fires on every focus change, so the startup
        /// checks run on the first activation only.
        /// </summary>
        private bool startupChecksDone;

        public MainWindow(MainViewModel viewModel)
        {
            InitializeComponent();
            this.mainViewModel = viewModel;
            this.DataContext = mainViewModel;

            // Each subscription lets the view model ask for UI without knowing the window; the
            // handlers answer through the event arguments they receive.
            this.mainViewModel.AddingPosition += this.ExecuteNewPositionDialog;
            this.mainViewModel.AskingForConfirmation += this.ShowConfirmationMsgDlg;
            this.mainViewModel.Closing += this.HandleCloseRequest;
            this.mainViewModel.CreatingProject += this.ExecuteNewProjectDialog;
            this.mainViewModel.CreatingReport += this.ExecuteCreateReportDialog;
            this.mainViewModel.OpeningProject += this.ExecuteOpenProjectDialog;  
            this.mainViewModel.SavingProject += this.ExecuteSaveProjectDialog;
            this.mainViewModel.ShowingSurvey += this.ExecuteSurveyDialog;
            this.mainViewModel.ErrorOccured += this.ShowErrorMsgDlg;
            this.mainViewModel.ShowingSaveChangesRequest += this.ShowSaveChangesRequestDialog;
            this.mainViewModel.EditingProjectSettings += this.ExecuteProjectSettingsDialog;
            this.mainViewModel.CreatingDxf += this.ExecuteCreateDxfDialog;

        }

        #region Event Handlers

        /// <summary>
        /// Builds the filter from the offered formats; for example, ("Text", "txt") and ("Comma
        /// separated", "csv") give "Text|*.txt|Comma separated|*.csv". With an empty list the
        /// filter stays null.
        /// </summary>
        private void ExecuteCreateReportDialog(object sender, CreateReportEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = e.FileName;
            dlg.DefaultExt = e.DefaultFileExtension;
            string filter = null;
            for (int i = 0; i < e.AvailableFileFormats.Count; i++)
            {
                // The separator goes only between pairs, so the filter never starts or ends with
                // "|".
                if (i > 0)
                {
                    filter += "|";
                }
                CreateReportEventArgs.FileFormatSpec format = e.AvailableFileFormats[i];
                filter += String.Format("{0}|*.{1}", format.Description, format.FileExtension);
            }
            dlg.Filter = filter;
            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, so a null result is treated the same as Cancel.
            if (result == true)
            {
                e.FileName = dlg.FileName;
                e.DoCreate = true;
                // Unlike the DXF path, the report is flagged to be shown once it has been created.
                e.ShowAfterCreate = true;
            }
            else
            {
                e.DoCreate = false;
            }
        }

        /// <summary>
        /// Works the same as the report dialog and uses the same event-args type, but sets
        /// ShowAfterCreate to false.
        /// </summary>
        private void ExecuteCreateDxfDialog(object sender, CreateReportEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = e.FileName;
            dlg.DefaultExt = e.DefaultFileExtension;
            string filter = null;
            for (int i = 0; i < e.AvailableFileFormats.Count; i++)
            {
                if (i > 0)
                {
                    filter += "|";
                }
                CreateReportEventArgs.FileFormatSpec format = e.AvailableFileFormats[i];
                filter += String.Format("{0}|*.{1}", format.Description, format.FileExtension);
            }
            dlg.Filter = filter;
            var result = dlg.ShowDialog();
            if (result == true)
            {
                e.FileName = dlg.FileName;
                e.DoCreate = true;
                e.ShowAfterCreate = false;
            }
            else
            {
                e.DoCreate = false;
            }
        }

        private void ExecuteNewPositionDialog(object sender, ShowEditorEventArgs e)
        {
            NewPositionDialog dlg = new NewPositionDialog();
            dlg.Owner = this;
            // Copies the window's DevExpress theme to the dialog so it matches the main window;
            // Owner keeps the dialog modal over this window.
            dlg.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, this.GetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty));
            // The dialog edits the view model supplied by the event, and ApplyChanges tells the
            // raiser whether to keep those edits.
            dlg.DataContext = e.ViewModel;
            var result = dlg.ShowDialog();
            if (result == true)
            {
                e.ApplyChanges = true;
            }
            else
            {
                e.ApplyChanges = false;
            }
        }

        private void ExecuteNewProjectDialog(object sender, ShowEditorEventArgs e)
        {
            NewProjectDialog dlg = new NewProjectDialog();
            dlg.Owner = this;
            dlg.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, this.GetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty));
            dlg.DataContext = e.ViewModel;
            var result = dlg.ShowDialog();
            if (result == true)
            {
                e.ApplyChanges = true;
            }
            else
            {
                e.ApplyChanges = false;
            }
        }

        private void ExecuteProjectSettingsDialog(object sender, ShowEditorEventArgs e)
        {
            ProjectSettingsDialog dlg = new ProjectSettingsDialog();
            dlg.Owner = this;
            dlg.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, this.GetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty));
            dlg.DataContext = e.ViewModel;
            var result = dlg.ShowDialog();
            if (result == true)
            {
                e.ApplyChanges = true;
            }
            else
            {
                e.ApplyChanges = false;
            }
        }

        private void ExecuteSaveProjectDialog(object sender, SaveProjectEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // Opens the picker in the folder of the current file name and pre-fills only the name
            // part.
            var projDir = Path.GetDirectoryName(e.FileName);
            dlg.InitialDirectory = projDir;           
            dlg.FileName = Path.GetFileName(e.FileName);
            dlg.DefaultExt = ".ebp";
            dlg.Filter = "Egcobox Project|*.ebx";
            var result = dlg.ShowDialog();
            // DoSave and FileName are written only when the user confirms; on cancel the event
            // args keep whatever values they already had.
            if (result == true)
            {
                e.FileName = dlg.FileName;
                e.DoSave = true;
            }
        }

        /// <summary>
        /// Works like the save picker, but sets DoOpen on confirmation and leaves the args
        /// unchanged otherwise.
        /// </summary>
        private void ExecuteOpenProjectDialog(object sender, OpenProjectEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            var projDir = Path.GetDirectoryName(e.FileName);
            dlg.InitialDirectory = projDir;
            dlg.FileName = Path.GetFileName(e.FileName);
            dlg.DefaultExt = ".ebp";
            dlg.Filter = "Egcobox Project|*.ebx";
            var result = dlg.ShowDialog();
            if (result == true)
            {
                e.FileName = dlg.FileName;
                e.DoOpen = true;
            }
        }

        private void ExecuteSurveyDialog(object sender, ShowViewEventArgs e)
        {
            SurveyDialog dlg = new SurveyDialog();
            dlg.Owner = this;
            dlg.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, this.GetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty));
            // Binds to the main view model's survey view model rather than to anything in the
            // event args, and ignores the dialog result.
            dlg.DataContext = this.mainViewModel.SurveyDialogViewModel;
            dlg.ShowDialog();
        }

        /// <summary>
        /// When the view model starts the exit, for example from a menu command, this flag makes
        /// DXRibbonWindow_Closing skip the exit command, and Close starts the window close. When it
        /// is raised during DXRibbonWindow_Closing, isClosing is true, so only the flag is set.
        /// </summary>
        private void HandleCloseRequest(object sender, EventArgs e)
        {
            vmInitiatedExit = true;
            if (!isClosing)
            {
                this.Close();
            }
        }

        private void ShowConfirmationMsgDlg(object sender, ConfirmationEventArgs e)
        {
            MessageBoxResult result = DevExpress.Xpf.Core.DXMessageBox.Show(this, e.Message, e.Title, MessageBoxButton.YesNo, e.IsWarning ? MessageBoxImage.Warning : MessageBoxImage.Question);
            // A No answer and a dismissed box both give DoAction false.
            e.DoAction = result == MessageBoxResult.Yes;
        }

        private void ShowErrorMsgDlg(object sender, ViewModels.ErrorEventArgs e)
        {
            DevExpress.Xpf.Core.DXMessageBox.Show(this, e.ErrorMsg, e.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ShowSaveChangesRequestDialog(object sender, SaveChangesRequestEventArgs e)
        {
            MessageBoxResult result = DevExpress.Xpf.Core.DXMessageBox.Show(this, e.Message, e.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Cancel sets only Cancel, and Yes sets only DoSave, leaving the other flag as it was;
            // No clears both so the raiser continues without saving.
            switch (result)
            {
                case MessageBoxResult.Cancel:
                    e.Cancel = true;
                    break;
                case MessageBoxResult.Yes:
                    e.DoSave = true;
                    break;
                default:
                    e.DoSave = false;
                    e.Cancel = false;
                    break;
            }
        }

        /// <summary>
        /// If the user closes the window, this runs ExitCommand. When the view model agrees, it
        /// raises Closing and HandleCloseRequest sets vmInitiatedExit, so the close goes on. If the
        /// view model never raises it, for example after a save-changes Cancel, the close is
        /// cancelled.
        /// </summary>
        private void DXRibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            this.isClosing = true;
            if (!vmInitiatedExit)
            {
                mainViewModel.ExitCommand.Execute(null);

                // check if ViewModel has handled the request, otherwise cancel exit
                e.Cancel = !vmInitiatedExit;
            }
            // Cleared after the decision so a later view-model Closing event can call Close again.
            this.isClosing = false;
        }

        private void ListBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ListBoxEdit listBoxEdit = sender as ListBoxEdit;
            // The application menu is closed before the project opens, so the menu is not left
            // over the newly loaded project.
            this.ribbonControl.CloseApplicationMenu();
            // SelectedIndex is -1 when the selection is cleared, which also raises this event, so
            // nothing is opened then.
            if (listBoxEdit.SelectedIndex > -1)
            {
                var fileViewModel = listBoxEdit.SelectedItem as RecentlyUsedFileViewModel;

                if (fileViewModel != null)
                {
                    this.mainViewModel.OpenProjectCommand.Execute(fileViewModel.FullPath);
                }
            }
        }

        private void DXRibbonWindow_Activated(object sender, EventArgs e)
        {
            if (!this.startupChecksDone)
            {
                this.startupChecksDone = true;

                // A fresh view model is created to read IsActivated and IsInTrialPeriod, and the
                // same instance is read again after the registration dialog.
                RegistrationInfoDialogViewModel registrationCheck = new RegistrationInfoDialogViewModel();
                if (!registrationCheck.IsActivated)
                {
                    RegistrationInfoDialog registrationInfoDlg = new RegistrationInfoDialog();
                    registrationInfoDlg.Owner = this;
                    registrationInfoDlg.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, this.GetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty));
                    registrationInfoDlg.DataContext = registrationCheck;
                    var result = registrationInfoDlg.ShowDialog();
                    // A true result means the user asked to register; any other result means they
                    // chose to continue unregistered.
                    if (result == true)
                    {
                        // user wants to register for full license
                        RegistrationDialog registrationDlg = new RegistrationDialog();
                        registrationDlg.Owner = this;
                        registrationDlg.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, this.GetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty));
                        registrationDlg.DataContext = new RegistrationDialogViewModel();
                        registrationDlg.ShowDialog();

                        // if still not activated and not in trial -> close application
                        if (!registrationCheck.IsActivated && !registrationCheck.IsInTrialPeriod)
                        {
                            // Close goes through DXRibbonWindow_Closing with vmInitiatedExit still
                            // false, so the view model's exit command runs there before the window
                            // closes.
                            this.Close();
                        } 
                    }
                    else
                    {
                        // user selected to continue -> but only allow if still in trial
                        if (!registrationCheck.IsInTrialPeriod)
                        {
                            this.Close();
                        }
                    }
                }

                // The update check runs after the registration step in the same activation.
                UpdateInfoDialogViewModel appcastCheck = new UpdateInfoDialogViewModel();
                if (appcastCheck.IsUpdateAvailable)
                {
                    UpdateInfoDialog updateInfoDlg = new UpdateInfoDialog();
                    updateInfoDlg.Owner = this;
                    updateInfoDlg.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, this.GetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty));
                    updateInfoDlg.DataContext = appcastCheck;
                    var result = updateInfoDlg.ShowDialog();
                    // A true result from the update dialog closes the main window.
                    if (result == true)
                    {
                        this.Close();
                    }
                }
            }
        }

        #endregion
    }
}
