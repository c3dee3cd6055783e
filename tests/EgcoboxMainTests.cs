/*
 * Drives the main view model through whole user sessions as the main window would, with a User
 * helper answering each dialog and confirmation request it raises. Tests cover the start, saving
 * and reopening, exit prompts, project settings, adding and removing positions, the recent file
 * list, failures to open or save, the survey offer, the trial licence and the update feed. Each
 * instance points the static settings file at its own temporary folder and clears the licence
 * server and update feed addresses, which single tests later set to local files. Because a run
 * leaves its traces in that settings file, several tests start the program repeatedly within the
 * same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelvoZo.Egcobox.UI.ViewModels;
using Xunit;

// The program's settings are one static file path, so tests that start the program run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class EgcoboxMainTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "EgcoboxMainTests" + Guid.NewGuid().ToString("N"));

        public EgcoboxMainTests()
        {
            // The folder exists before any start, so the program can write its settings file
            // there.
            Directory.CreateDirectory(dir);
            ProgramSettings.FilePath = Path.Combine(dir, "Settings.xml");
            // With both addresses null, the licence and update view models have no server to ask
            // unless a test sets one.
            ProgramSettings.LicenceServerUrl = ProgramSettings.UpdateFeedUrl = null;
        }

        public void Dispose()
        {
            // Removes the settings file and every project file the test saved.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Serves the main view model's requests the way MainWindow does, answering as told.
        /// </summary>
        private class User
        {
            /// <summary>
            /// While null, the open and save dialogs leave DoOpen and DoSave unset, which acts as a
            /// cancelled dialog.
            /// </summary>
            public string FileName;
            /// <summary>
            /// Receives the dialog view model, may edit it, and its return value decides whether
            /// the edits are applied.
            /// </summary>
            public Func<object, bool> Editor = vm => true;
            public bool Confirm;
            /// <summary>
            /// "Yes" asks for a save and "Cancel" aborts; any other answer, such as "No", sets
            /// neither flag and so discards the changes.
            /// </summary>
            public string SaveChanges = "No";
            /// <summary>
            /// Counts of save-changes requests, close requests and survey offers, read back by the
            /// tests.
            /// </summary>
            public int SaveChangesRequests, Closings, Surveys;
            public List<string> Errors = new List<string>();

            public User(MainViewModel vm)
            {
                vm.AddingPosition += (s, e) => e.ApplyChanges = Editor(e.ViewModel);
                vm.CreatingProject += (s, e) => e.ApplyChanges = Editor(e.ViewModel);
                vm.EditingProjectSettings += (s, e) => e.ApplyChanges = Editor(e.ViewModel);
                vm.AskingForConfirmation += (s, e) => e.DoAction = Confirm;
                vm.Closing += (s, e) => Closings++;
                vm.ShowingSurvey += (s, e) => Surveys++;
                vm.ErrorOccured += (s, e) => Errors.Add(e.ErrorMsg);
                vm.OpeningProject += (s, e) => { if (FileName != null) { e.FileName = FileName; e.DoOpen = true; } };
                vm.SavingProject += (s, e) => { if (FileName != null) { e.FileName = FileName; e.DoSave = true; } };
                vm.ShowingSaveChangesRequest += (s, e) =>
                {
                    SaveChangesRequests++;
                    if (SaveChanges == "Cancel") e.Cancel = true;
                    else if (SaveChanges == "Yes") e.DoSave = true;
                };
            }
        }

        private static MainViewModel Start(out User user)
        {
            var vm = new MainViewModel();
            user = new User(vm);
            // Initialize(null) starts the program with a new project and no file to open.
            vm.Initialize(null);
            return vm;
        }

        private string InDir(string name) => Path.Combine(dir, name);

        /// <summary>
        /// The position choice of the ribbon keeps its selection only when the positions are
        /// announced before the selected one.
        /// </summary>
        private static List<string> PositionChanges(MainViewModel vm)
        {
            var changed = new List<string>();
            // Only property names containing "Position" are recorded, so a test can check the
            // order in which Positions and SelectedPosition are announced.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName.Contains("Position")) changed.Add(e.PropertyName); };
            return changed;
        }

        [Fact]
        public void StartShowsANewProjectWithOneRectangularPositionAndExitsWithoutAsking()
        {
            MainViewModel vm = Start(out User user);
            Assert.Single(vm.Positions);
            Assert.Same(vm.SelectedPosition, vm.Viewport3DViewModel.ProjectPosition);
            Assert.Equal(4, vm.SelectedPosition.BalconyPlate.Outline.Count);
            Assert.Equal("Germany", vm.Country);
            vm.ExitCommand.Execute(null);
            // An untouched new project is not treated as changed, so exiting closes without asking
            // to save.
            Assert.Equal(0, user.SaveChangesRequests);
            Assert.Equal(1, user.Closings);
        }

        [Fact]
        public void ProjectSavedAndOpenedAgainKeepsItsPositions()
        {
            MainViewModel vm = Start(out User user);
            // Adding the named position changes the project, and the save dialog is answered with
            // a.ebx.
            user.Editor = e => { ((NewPositionDialogViewModel)e).Name = "Corner"; return true; };
            vm.AddPositionCommand.Execute(null);
            user.FileName = InDir("a.ebx");
            vm.SaveProjectCommand.Execute(null);

            MainViewModel other = Start(out User otherUser);
            otherUser.FileName = user.FileName;
            List<string> changed = PositionChanges(other);
            other.OpenProjectCommand.Execute(null);
            // Opening must announce Positions and then SelectedPosition, each exactly once.
            Assert.Equal(new[] { "Positions", "SelectedPosition" }, changed);
            Assert.Equal(new[] { "Position 1", "Corner" }, other.Positions.Select(p => p.Name));
            Assert.Same(other.Positions[0], other.SelectedPosition);
            Assert.Same(other.Positions[0], other.Viewport3DViewModel.ProjectPosition);

            // A file on the command line is opened after the start, by a second Initialize.
            MainViewModel third = Start(out User thirdUser);
            // The project opened by this second Initialize counts as unchanged, so the exit below
            // asks nothing.
            third.Initialize(user.FileName);
            Assert.Equal(2, third.Positions.Count);
            third.ExitCommand.Execute(null);
            Assert.Equal(0, thirdUser.SaveChangesRequests);
        }

        [Fact]
        public void ExitAsksToSaveChangesAndClosesOnlyWhenAllowed()
        {
            // answer, file chosen in the save dialog, saved, closed
            foreach (var (answer, file, saved, closed) in new[] {
                ("Yes", "yes.ebx", true, true), ("Yes", null, false, false),
                ("No", "no.ebx", false, true), ("Cancel", "cancel.ebx", false, false) })
            {
                MainViewModel vm = Start(out User user);
                // The default Editor accepts the new position, so the project is changed and exit
                // must ask once.
                vm.AddPositionCommand.Execute(null);
                user.SaveChanges = answer;
                user.FileName = file == null ? null : InDir(file);
                vm.ExitCommand.Execute(null);
                Assert.Equal(1, user.SaveChangesRequests);
                // A "Yes" with a cancelled save dialog writes nothing and keeps the program open,
                // as "Cancel" does; "No" closes without writing no.ebx.
                Assert.Equal(saved, file != null && File.Exists(InDir(file)));
                Assert.Equal(closed ? 1 : 0, user.Closings);
            }
        }

        [Fact]
        public void NewProjectAndProjectSettingsApplyOnlyWhenConfirmed()
        {
            MainViewModel vm = Start(out User user);
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Changes made in a dialog and then refused must not reach the view model.
            user.Editor = e => { ((ProjectSettingsDialogViewModel)e).Country = "Austria"; return false; };
            vm.EditProjectSettingsCommand.Execute(null);
            Assert.Equal("Germany", vm.Country);
            user.Editor = e => { ((ProjectSettingsDialogViewModel)e).Country = "Austria"; return true; };
            vm.EditProjectSettingsCommand.Execute(null);
            Assert.Equal("Austria", vm.Country);
            Assert.Contains("Country", changed);

            // The edited project is dropped only after the save-changes answer; the new one is clean.
            user.Editor = e => { var p = (NewProjectDialogViewModel)e; p.Country = "Italy"; p.Name = "Loggia"; return true; };
            List<string> positionChanges = PositionChanges(vm);
            vm.NewProjectCommand.Execute(null);
            // The positions list is replaced first and the selection follows it, as with opening a
            // file.
            Assert.Equal(new[] { "Positions", "SelectedPosition" }, positionChanges);
            Assert.Equal(1, user.SaveChangesRequests);
            Assert.Equal("Italy", vm.Country);
            Assert.Same(vm.Positions[0], vm.SelectedPosition);
            Assert.Equal("Loggia", vm.SelectedPosition.Name);
            // The project made just before is unchanged, so no save-changes request follows; a
            // zero thickness gives a single error and leaves the Loggia project in place.
            user.Editor = e => { ((NewProjectDialogViewModel)e).Thickness = 0; return true; };
            vm.NewProjectCommand.Execute(null);
            Assert.Equal(1, user.SaveChangesRequests);
            Assert.Single(user.Errors);
            Assert.Equal("Loggia", vm.SelectedPosition.Name);
        }

        [Fact]
        public void PositionsAreAddedRemovedAndClonedAsTheUserAnswers()
        {
            MainViewModel vm = Start(out User user);
            user.Editor = e => false;
            // A refused dialog adds no position.
            vm.AddPositionCommand.Execute(null);
            Assert.Single(vm.Positions);
            user.Editor = e => { var p = (NewPositionDialogViewModel)e; p.LengthX = 2000; return true; };
            vm.AddPositionCommand.Execute(null);
            // The default name numbers the new position after the count, and the new position is
            // selected and shown.
            Assert.Equal("Position 2", vm.SelectedPosition.Name);
            Assert.Same(vm.SelectedPosition, vm.Viewport3DViewModel.ProjectPosition);
            // A LengthX of 2000 makes the rectangular outline reach x = 2000.
            Assert.Equal(2000, vm.SelectedPosition.BalconyPlate.Outline.Max(n => n.X));

            vm.ClonePositionCommand.Execute(null);
            Assert.Equal(new[] { "Position 1", "Position 2", "Position 2 (copy)" }, vm.Positions.Select(p => p.Name));
            Assert.Same(vm.Positions[2], vm.SelectedPosition);
            // The clone must own copies of the outline nodes, so editing one position leaves the
            // other unchanged.
            Assert.NotSame(vm.Positions[1].BalconyPlate.Outline[0], vm.Positions[2].BalconyPlate.Outline[0]);

            // Confirm is still false, so the removal is refused and all three positions stay.
            vm.RemovePositionCommand.Execute(null);
            Assert.Equal(3, vm.Positions.Count);
            user.Confirm = true;
            vm.RemovePositionCommand.Execute(null);
            Assert.True(vm.RemovePositionCommand.CanExecute(null));
            // Trace: three positions, one refused removal, then two confirmed ones leave one
            // position, after which removal is disabled.
            vm.RemovePositionCommand.Execute(null);
            // A project keeps one position, which stays shown.
            Assert.Equal(new[] { "Position 1" }, vm.Positions.Select(p => p.Name));
            Assert.Same(vm.Positions[0], vm.Viewport3DViewModel.ProjectPosition);
            Assert.False(vm.RemovePositionCommand.CanExecute(null));
        }

        [Fact]
        public void RecentFilesAreNewestFirstCappedAndKeptAcrossStarts()
        {
            MainViewModel vm = Start(out User user);
            // Saving twelve files, 0 to 11, leaves the ten newest in the list, 11 down to 2; files
            // 0 and 1 are dropped.
            for (int i = 0; i < 12; i++)
            {
                user.FileName = InDir(i + ".ebx");
                vm.SaveProjectCommand.Execute(null);
            }
            // The path given as the parameter is opened, and reopening 5.ebx moves it to the front
            // without duplicating it, giving 5, 11, 10, ... 6, 4, 3, 2.
            vm.OpenProjectCommand.Execute(InDir("5.ebx"));
            string[] expected = new[] { 5, 11, 10, 9, 8, 7, 6, 4, 3, 2 }.Select(i => InDir(i + ".ebx")).ToArray();
            Assert.Equal(expected, vm.RecentlyUsedFiles.Select(f => f.FullPath));
            Assert.Equal("5.ebx", vm.RecentlyUsedFiles[0].FileName);
            // A fresh view model reads the same list back from the settings file.
            Assert.Equal(expected, new MainViewModel().RecentlyUsedFiles.Select(f => f.FullPath));
        }

        [Fact]
        public void OpenAndSaveFailuresReachTheUser()
        {
            MainViewModel vm = Start(out User user);
            // The file ends inside an unclosed element, so it cannot be parsed as a project.
            File.WriteAllText(InDir("broken.ebx"), "<Project><Positions>");
            vm.OpenProjectCommand.Execute(InDir("missing.ebx"));
            vm.OpenProjectCommand.Execute(InDir("broken.ebx"));
            user.FileName = Path.Combine(dir, "no folder", "a.ebx");
            vm.SaveProjectCommand.Execute(null);
            // Each failure, a missing file, an unparsable file and a save into a folder that does
            // not exist, gives its own error; the project stays as it was and no file enters the
            // recent list.
            Assert.Equal(3, user.Errors.Count);
            Assert.Contains("missing.ebx", user.Errors[0]);
            Assert.Single(vm.Positions);
            Assert.Empty(vm.RecentlyUsedFiles);
        }

        [Fact]
        public void SurveyIsOfferedOnceOnLeavingAfterTheFifthStart()
        {
            var surveys = new List<int>();
            // All seven starts share the settings file, so each one counts toward the same start
            // total.
            for (int i = 0; i < 7; i++)
            {
                MainViewModel vm = Start(out User user);
                vm.ExitCommand.Execute(null);
                surveys.Add(user.Surveys);
            }
            // The survey is offered only on leaving the fifth start, and not again on the sixth or
            // seventh.
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 0, 0 }, surveys);
        }

        [Fact]
        public void TrialStartsOnceAndLastsItsDaysWhileTheLicenceServerRefuses()
        {
            var licence = new RegistrationInfoDialogViewModel();
            Assert.False(licence.IsActivated);
            Assert.False(licence.IsInTrialPeriod);
            Assert.True(licence.UseAsTrialVersionCommand.CanExecute(null));
            // Starting the trial makes the program run in the trial period and disables a second
            // start of it.
            licence.UseAsTrialVersionCommand.Execute(null);
            Assert.True(licence.IsInTrialPeriod);
            Assert.False(licence.UseAsTrialVersionCommand.CanExecute(null));

            // The main view model keeps its recent files in the same settings without losing the trial.
            MainViewModel vm = Start(out User user);
            user.FileName = InDir("a.ebx");
            vm.SaveProjectCommand.Execute(null);
            // Saving a project updates the recent files in the settings, yet a new licence view
            // model must still see the trial as begun.
            Assert.False(new RegistrationInfoDialogViewModel().UseAsTrialVersionCommand.CanExecute(null));

            var registration = new RegistrationDialogViewModel { Name = "A", Company = "B", Email = "a@b.c", SerialNumber = "1234" };
            // With no licence server address set, registration fails and the message says it was
            // refused.
            Assert.False(registration.Finish());
            Assert.Contains("refused", registration.Message);
            // An activation written into the settings by hand counts only if the server confirms it.
            ProgramSettings.Change(s => s.Activation = "typed by hand");
            Assert.False(licence.IsActivated);
            // A file URL to a file that does not exist stands for a server that cannot be reached.
            ProgramSettings.LicenceServerUrl = new Uri(InDir("missing.xml")).AbsoluteUri;
            registration.FinishCommand.Execute(null);
            Assert.Contains("could not be reached", registration.Message);
            Assert.False(licence.IsActivated);

            // Moving the trial start one day further back than TrialDays ends the trial, and it
            // cannot be started again.
            ProgramSettings.Change(s => s.TrialStart = DateTime.UtcNow.AddDays(-RegistrationInfoDialogViewModel.TrialDays - 1));
            Assert.False(licence.IsInTrialPeriod);
            Assert.False(licence.UseAsTrialVersionCommand.CanExecute(null));
        }

        [Fact]
        public void UpdateIsOfferedOnlyForANewerVersionInTheFeed()
        {
            var standIn = new UpdateInfoDialogViewModel();
            // With no feed address, a version is still reported, but no update is offered.
            Assert.NotNull(standIn.AvailableVersion);
            Assert.False(standIn.IsUpdateAvailable);

            // A feed naming version 99.0, taken as newer than the running program, must offer its
            // link as the download.
            File.WriteAllText(InDir("feed.xml"), "<appcast><version>99.0</version><link>https://localhost/setup.exe</link><notes>New</notes></appcast>");
            ProgramSettings.UpdateFeedUrl = new Uri(InDir("feed.xml")).AbsoluteUri;
            var newer = new UpdateInfoDialogViewModel();
            Assert.True(newer.IsUpdateAvailable);
            Assert.Equal("https://localhost/setup.exe", newer.DownloadUrl);

            ProgramSettings.UpdateFeedUrl = new Uri(InDir("missing.xml")).AbsoluteUri;
            // A feed file that cannot be read offers no update rather than throwing.
            Assert.False(new UpdateInfoDialogViewModel().IsUpdateAvailable);
        }
    }
}
