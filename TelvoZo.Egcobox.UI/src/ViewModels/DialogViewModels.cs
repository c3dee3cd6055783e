using System.IO;
using TelvoZo.Egcobox.Entities;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// The fields of the new-position dialog: a rectangular balcony plate, sizes in mm.
    /// </summary>
    public class NewPositionDialogViewModel
    {
        public string Name { get; set; } = "Position 1";
        public double LengthX { get; set; } = 4000;
        public double LengthY { get; set; } = 1500;
        public double Thickness { get; set; } = 200;

        public bool IsValid => LengthX > 0 && LengthY > 0 && Thickness > 0;

        public ProjectPosition CreatePosition()
        {
            return ProjectPosition.CreateRectangular(Name, LengthX, LengthY, Thickness);
        }
    }

    /// <summary>
    /// The fields of the new-project dialog: the project and its first position.
    /// </summary>
    public class NewProjectDialogViewModel : NewPositionDialogViewModel
    {
        public string ProjectName { get; set; } = "New project";
        public string Country { get; set; } = "Germany";
    }

    /// <summary>
    /// The project settings; the main view model copies them into the project only when the
    /// dialog is confirmed.
    /// </summary>
    public class ProjectSettingsDialogViewModel
    {
        public string ProjectName { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// The survey dialog only offers its buttons; its answer is not read.
    /// </summary>
    public class SurveyDialogViewModel
    {
    }

    /// <summary>
    /// An entry of the backstage list of recently used files.
    /// </summary>
    public class RecentlyUsedFileViewModel
    {
        public RecentlyUsedFileViewModel(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
    }
}
