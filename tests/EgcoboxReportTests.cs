/*
 * Tests the main view model's report and DXF commands by reading back the files they write. Each
 * test gets its own temporary directory, holding a redirected settings file. The CreatingReport
 * and CreatingDxf handlers stand in for the save dialog: they record each request and the proposed
 * name, then answer with chosenFile or cancel when it is null. Create sets the file, runs a
 * command and returns what was written. BuildProject fills and calculates position 1, so the
 * outputs contain both input and results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TelvoZo.Egcobox.UI.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose afterwards, which deletes the
    /// whole directory.
    /// </summary>
    public class EgcoboxReportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "EgcoboxReportTests" + Guid.NewGuid().ToString("N"));
        private readonly MainViewModel vm;
        private readonly List<CreateReportEventArgs> requests = new List<CreateReportEventArgs>();
        private readonly List<string> proposedNames = new List<string>();
        private readonly List<string> errors = new List<string>();
        // The window's answer: the chosen file, or null for a cancelled dialog.
        private string chosenFile;

        public EgcoboxReportTests()
        {
            Directory.CreateDirectory(dir);
            // The settings path points into the test directory before the view model is built. The
            // cancel test expects Settings.xml to be the only file there.
            ProgramSettings.FilePath = Path.Combine(dir, "Settings.xml");
            vm = new MainViewModel();
            vm.CreatingReport += Answer;
            vm.CreatingDxf += Answer;
            vm.ErrorOccured += (s, e) => errors.Add(e.ErrorMsg);
            // Accepts every position the add command proposes.
            vm.AddingPosition += (s, e) => e.ApplyChanges = true;
            vm.Initialize(null);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Serves both events, since DXF export raises the same argument type.
        /// </summary>
        private void Answer(object sender, CreateReportEventArgs e)
        {
            requests.Add(e);
            proposedNames.Add(e.FileName);
            e.FileName = chosenFile;
            // A null file answers as a cancelled dialog. ShowAfterCreate is false, so a written
            // file is not shown.
            e.DoCreate = chosenFile != null;
            e.ShowAfterCreate = false;
        }

        private string Create(System.Windows.Input.ICommand command, string name)
        {
            chosenFile = Path.Combine(dir, name);
            command.Execute(null);
            // Throws if the command wrote nothing to the chosen file.
            return File.ReadAllText(chosenFile);
        }

        /// <summary>
        /// Position 1 (4000 x 1500 mm, 200 mm thick) with a circular hole, a point support, a
        /// connection along its first edge and a point load, calculated;
        /// Position 2 stays bare and uncalculated.
        /// </summary>
        private LoadCombinationResultViewModel BuildProject()
        {
            vm.AddPositionCommand.Execute(null);
            vm.SelectedPosition = vm.Positions[0];
            Viewport3DViewModel viewport = vm.Viewport3DViewModel;
            viewport.AddCircularHole(1000, 750, 200);
            viewport.AddPointSupport(3000, 500);
            // Edge 0 is the bottom edge from (0,0) to (4000,0), which the reports number as edge
            // 1.
            viewport.AddEgcoboxConnection(vm.SelectedPosition.BalconyPlate.Outline.GetEdge(0));
            viewport.AddPointLoad(2000, 1000);
            vm.CalculatePositionCommand.Execute(null);
            LoadCombinationResultViewModel result = viewport.LoadCombinationResults[0];
            return result;
        }

        [Fact]
        public void EachReportKindWritesWhatItLists()
        {
            LoadCombinationResultViewModel result = BuildProject();
            // Reports that include results must contain each of these strings.
            string[] results = { result.Name, result.MaxPosDeflection.Deflection, result.MaxNegDeflection.Deflection, result.MaxPosMoment.Moment,
                result.MaxNegMoment.Moment, result.MaxPosShearForce.ShearForce, result.MaxNegShearForce.ShearForce };
            // The load value is formatted with the current culture, as the report writes it. Nodes
            // are numbered from 1, so node 2 is (4000; 0).
            string[] input = { "Node 2: (4000; 0), thickness 200 mm", "Circular, centre (1000; 750), diameter 400 mm", "Point support at (3000; 500)",
                "edge 1 from (0; 0) to (4000; 0): continuous, height 200 mm, insulation normal, length 4000 mm", "Point load " + 1.ToString("0.00") + " kN at (2000; 1000)" };

            string position = Create(vm.ReportPositionCommand, "position.rtf");
            Assert.StartsWith(@"{\rtf1", position);
            Assert.All(input.Concat(results).Concat(new[] { "Position 1" }), s => Assert.Contains(s, position));
            Assert.DoesNotContain("Position 2", position);
            Assert.Equal("rtf", requests.Last().DefaultFileExtension);
            // The proposed name is built from the position name and the report kind.
            Assert.Equal("Position 1 - Position report.rtf", proposedNames.Last());
            Assert.Contains(requests.Last().AvailableFileFormats, f => f.FileExtension == "rtf");

            string shortPosition = Create(vm.ShortReportPositionCommand, "short.txt");
            // The short report is plain text without input items such as supports.
            Assert.DoesNotContain(@"{\rtf1", shortPosition);
            Assert.All(results, s => Assert.Contains(s, shortPosition));
            Assert.DoesNotContain("Point support", shortPosition);

            string project = Create(vm.ReportProjectCommand, "project.rtf");
            // The project report covers both positions, marks the uncalculated one and separates
            // them with an RTF page break.
            Assert.All(input.Concat(results).Concat(new[] { "Position 2", "Not calculated.", @"\page" }), s => Assert.Contains(s, project));

            string shortProject = Create(vm.ShortReportProjectCommand, "shortproject.rtf");
            Assert.All(results.Concat(new[] { "Position 2", "Not calculated." }), s => Assert.Contains(s, shortProject));
            // The short project report leaves out input such as the hole.
            Assert.DoesNotContain("Circular", shortProject);

            string orderList = Create(vm.OrderListReportCommand, "order.txt");
            Assert.Contains("Egcobox along edge 1 from (0; 0) to (4000; 0): length 4000 mm, height 200 mm", orderList);
            Assert.Contains("Position 2", orderList);
            Assert.Contains("Total length: 4000 mm", orderList);
            // The order list sums connection lengths and carries no results.
            Assert.DoesNotContain(result.Name, orderList);
        }

        [Fact]
        public void TitlePageOnlyWhenChosen()
        {
            // The title page writes today's date in the current culture's short format.
            string date = DateTime.Today.ToString("d", CultureInfo.CurrentCulture);
            string without = Create(vm.ShortReportProjectCommand, "without.txt");
            Assert.DoesNotContain(date, without);
            Assert.DoesNotContain("New project", without);

            vm.IncludeTitlePage = true;
            string with = Create(vm.ShortReportProjectCommand, "with.txt");
            Assert.Contains(date, with);
            Assert.Contains("Project: New project", with);
        }

        [Fact]
        public void DxfHoldsTheClosedOutlineAndACircleForACircularHoleOnTheLayerOfItsPosition()
        {
            BuildProject();
            string[] lines = Create(vm.DxfExportPositionCommand, "position.dxf").Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal("dxf", requests.Last().DefaultFileExtension);
            // Entities as group code/value maps, split at each code 0.
            var entities = new List<Dictionary<int, string>>();
            // DXF alternates a group-code line with a value line. Code 0 starts a new entity, and
            // later codes fill that entity's map.
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                int code = int.Parse(lines[i].Trim());
                if (code == 0) entities.Add(new Dictionary<int, string>());
                entities.Last()[code] = lines[i + 1];
            }
            // The file starts with a SECTION of type ENTITIES and ends with ENDSEC and EOF.
            Assert.Equal(new[] { "SECTION", "ENDSEC", "EOF" }, new[] { entities[0][0], entities[entities.Count - 2][0], entities.Last()[0] });
            Assert.Equal("ENTITIES", entities[0][2]);
            var segments = entities.Where(e => e[0] == "LINE").Select(e => string.Join(" ", e[10], e[20], e[11], e[21])).ToList();
            // These four lines close the 4000 x 1500 outline.
            Assert.All(new[] { "0 0 4000 0", "4000 0 4000 1500", "4000 1500 0 1500", "0 1500 0 0" }, s => Assert.Contains(s, segments));
            // The hole is written as a circle of radius 200 at its centre, on layer Position_1
            // (group code 8).
            Dictionary<int, string> hole = entities.Single(e => e[0] == "CIRCLE" && e[40] == "200");
            Assert.Equal(new[] { "1000", "750", "Position_1" }, new[] { hole[10], hole[20], hole[8] });

            string project = Create(vm.DxfExportProjectCommand, "project.dxf");
            // The project export puts position 2 on its own layer.
            Assert.Contains("\r\n  8\r\nPosition_2\r\n", project);
        }

        [Fact]
        public void CancelledDialogWritesNothingAndAFailedWriteReachesTheUser()
        {
            // A cancelled dialog still raises a request for each command but writes no file and
            // reports no error.
            chosenFile = null;
            vm.ReportPositionCommand.Execute(null);
            vm.DxfExportProjectCommand.Execute(null);
            Assert.Equal(2, requests.Count);
            Assert.Equal(new[] { "Settings.xml" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            Assert.Empty(errors);

            // The missing subfolder makes the write fail, and each error message names the chosen
            // path.
            chosenFile = Path.Combine(dir, "missing", "report.rtf");
            vm.OrderListReportCommand.Execute(null);
            vm.DxfExportPositionCommand.Execute(null);
            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.Contains(chosenFile, e));
        }
    }
}
