using System;
using System.Collections.Generic;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// Asks the window for a file to write a report or a DXF file to. The window writes the chosen
    /// name back and sets DoCreate.
    /// </summary>
    public class CreateReportEventArgs : EventArgs
    {
        public CreateReportEventArgs(string fileName, string defaultFileExtension, IList<FileFormatSpec> availableFileFormats)
        {
            FileName = fileName;
            DefaultFileExtension = defaultFileExtension;
            AvailableFileFormats = availableFileFormats;
        }

        public string FileName { get; set; }
        public string DefaultFileExtension { get; }
        public IList<FileFormatSpec> AvailableFileFormats { get; }
        public bool DoCreate { get; set; }
        public bool ShowAfterCreate { get; set; }

        /// <summary>
        /// One entry of the file dialog's filter; the extension has no dot.
        /// </summary>
        public class FileFormatSpec
        {
            public FileFormatSpec(string description, string fileExtension)
            {
                Description = description;
                FileExtension = fileExtension;
            }

            public string Description { get; }
            public string FileExtension { get; }
        }
    }

    /// <summary>
    /// Asks the window to show an editor dialog on ViewModel; ApplyChanges is true only when the
    /// user confirmed it.
    /// </summary>
    public class ShowEditorEventArgs : EventArgs
    {
        public ShowEditorEventArgs(object viewModel)
        {
            ViewModel = viewModel;
        }

        public object ViewModel { get; }
        public bool ApplyChanges { get; set; }
    }

    /// <summary>
    /// Asks the window for the file to save the project to; the window sets DoSave only when the
    /// user chose one.
    /// </summary>
    public class SaveProjectEventArgs : EventArgs
    {
        public SaveProjectEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
        public bool DoSave { get; set; }
    }

    /// <summary>
    /// Asks the window for the project file to open; the window sets DoOpen only when the user
    /// chose one.
    /// </summary>
    public class OpenProjectEventArgs : EventArgs
    {
        public OpenProjectEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
        public bool DoOpen { get; set; }
    }

    /// <summary>
    /// Asks the window to show a view; the view model it shows is known to the window.
    /// </summary>
    public class ShowViewEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A yes/no question; DoAction is true when the user answered yes.
    /// </summary>
    public class ConfirmationEventArgs : EventArgs
    {
        public ConfirmationEventArgs(string message, string title, bool isWarning)
        {
            Message = message;
            Title = title;
            IsWarning = isWarning;
        }

        public string Message { get; }
        public string Title { get; }
        public bool IsWarning { get; }
        public bool DoAction { get; set; }
    }

    /// <summary>
    /// An error to show to the user.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string errorMsg, string title)
        {
            ErrorMsg = errorMsg;
            Title = title;
        }

        public string ErrorMsg { get; }
        public string Title { get; }
    }

    /// <summary>
    /// Asks whether unsaved changes are saved (DoSave), dropped (neither flag) or whether the
    /// action that would drop them is cancelled (Cancel).
    /// </summary>
    public class SaveChangesRequestEventArgs : EventArgs
    {
        public SaveChangesRequestEventArgs(string message, string title)
        {
            Message = message;
            Title = title;
        }

        public string Message { get; }
        public string Title { get; }
        public bool DoSave { get; set; }
        public bool Cancel { get; set; }
    }
}
