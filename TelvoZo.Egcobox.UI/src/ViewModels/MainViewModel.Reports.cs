/*
 * Builds the report and DXF export commands and turns each into a file request. CreateReport and
 * ExportDxf pick the positions and a proposed file name, and CreateFile raises the given event so
 * the window can choose the file, then runs the writer on the chosen name. The position commands
 * read the selected position only when run; they are enabled only while one is selected and are
 * re-queried whenever SelectedPosition changes. The project commands get no enabling condition.
 * Reports take their numbers through GetResults from the results the calculation keeps per
 * position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using TelvoZo.Egcobox.Entities;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// Reports and DXF export: each asks the window for the file through CreatingReport or
    /// CreatingDxf, writes it only when DoCreate is set and opens it when ShowAfterCreate is set.
    /// </summary>
    public partial class MainViewModel
    {
        private bool includeTitlePage;

        public ICommand ReportPositionCommand { get; private set; }
        public ICommand ShortReportPositionCommand { get; private set; }
        public ICommand ReportProjectCommand { get; private set; }
        public ICommand ShortReportProjectCommand { get; private set; }
        public ICommand OrderListReportCommand { get; private set; }
        public ICommand DxfExportPositionCommand { get; private set; }
        public ICommand DxfExportProjectCommand { get; private set; }

        public bool IncludeTitlePage
        {
            get { return includeTitlePage; }
            set { SetProperty(ref includeTitlePage, value); }
        }

        private void InitializeReportCommands()
        {
            // Shared by the three position commands; the PropertyChanged handler below makes them
            // re-query it when the selection changes.
            Func<object, bool> hasPosition = p => selectedPosition != null;
            var positionCommands = new[]
            {
                new RelayCommand(p => CreateReport(ReportKind.Position), hasPosition),
                new RelayCommand(p => CreateReport(ReportKind.ShortPosition), hasPosition),
                new RelayCommand(p => ExportDxf(new[] { selectedPosition }, selectedPosition.Name), hasPosition)
            };
            ReportPositionCommand = positionCommands[0];
            ShortReportPositionCommand = positionCommands[1];
            DxfExportPositionCommand = positionCommands[2];
            ReportProjectCommand = new RelayCommand(p => CreateReport(ReportKind.Project));
            ShortReportProjectCommand = new RelayCommand(p => CreateReport(ReportKind.ShortProject));
            OrderListReportCommand = new RelayCommand(p => CreateReport(ReportKind.OrderList));
            // The positions and the project name are read when the command runs, so they follow
            // the project that is open at that time.
            DxfExportProjectCommand = new RelayCommand(p => ExportDxf(project.Positions, project.Name));
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SelectedPosition))
                {
                    foreach (RelayCommand command in positionCommands) command.RaiseCanExecuteChanged();
                }
            };
        }

        private void CreateReport(ReportKind kind)
        {
            // Only the two position kinds narrow the report to the selected position; every other
            // kind covers all positions of the project.
            bool ofPosition = kind == ReportKind.Position || kind == ReportKind.ShortPosition;
            IList<ProjectPosition> positions = ofPosition ? new[] { selectedPosition } : project.Positions;
            string title = ReportWriter.Title(kind);
            // The proposed name joins the position or project name with the report title, so
            // position "P1" and a title "T" give "P1 - T".
            CreateFile(CreatingReport, (ofPosition ? selectedPosition.Name : project.Name) + " - " + title, ReportWriter.FileFormats, title,
                file => new ReportWriter(project.Name, GetResults).Write(file, kind, positions, IncludeTitlePage));
        }

        private void ExportDxf(IList<ProjectPosition> positions, string name)
        {
            CreateFile(CreatingDxf, name, DxfWriter.FileFormats, "DXF export", file => new DxfWriter().Write(file, positions));
        }

        /// <summary>
        /// Proposes name with the first format's extension; a failure to write or open reaches
        /// the user through ErrorOccured.
        /// </summary>
        private void CreateFile(EventHandler<CreateReportEventArgs> handler, string name, IList<CreateReportEventArgs.FileFormatSpec> formats, string title, Action<string> write)
        {
            // The first format is the default: its extension goes on the proposed name and is
            // passed as DefaultFileExtension.
            string extension = formats[0].FileExtension;
            char[] invalid = Path.GetInvalidFileNameChars();
            // Each character that is invalid in a file name becomes '_', so a name "A/B" is
            // proposed as "A_B" plus "." and the extension; a null name falls back to the title.
            var request = new CreateReportEventArgs(new string((name ?? title).Select(c => invalid.Contains(c) ? '_' : c).ToArray()) + "." + extension, extension, formats);
            // Without a subscriber DoCreate keeps its false start and nothing is written.
            handler?.Invoke(this, request);
            if (!request.DoCreate)
            {
                return;
            }
            try
            {
                write(request.FileName);
                if (request.ShowAfterCreate)
                {
                    // Shell execution opens the written file with the program the system
                    // associates with its extension.
                    Process.Start(new ProcessStartInfo(request.FileName) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                // This one handler covers a failure in the writer as well as in opening the file;
                // the error carries the report title.
                ShowError(string.Format("The file {0} could not be written or opened:\n{1}", request.FileName, ex.Message), title);
            }
        }

        /// <summary>
        /// The results the viewport holds for the position it shows; other positions have none.
        /// </summary>
        private IEnumerable<LoadCombinationResultViewModel> GetResults(ProjectPosition position)
        {
            // The dictionary is filled by Calculate and loses a position's entry when its model is
            // edited, so this returns null for a position that was not calculated since then.
            return results.TryGetValue(position, out PositionCalculationResult result) ? result.LoadCombinationResults : null;
        }
    }
}
