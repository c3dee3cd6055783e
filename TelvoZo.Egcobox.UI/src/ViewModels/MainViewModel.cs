/*
 * Holds the open project, its selected position and the list of recent files, and carries out the
 * main window's commands. Every dialog is requested by raising an event with an argument object
 * whose answer flags the window sets; the code reads them back once the event returns, so an event
 * without a subscriber counts as a refusal. The isDirty flag tracks unsaved changes: viewport
 * model changes and edits of the settings or of the positions set it, while loading, creating and
 * saving clear it. ConfirmDiscard checks it before a new project, an opened project or an exit
 * replaces the current state. The recent-file stack is mirrored into ProgramSettings after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using TelvoZo.Egcobox.Entities;
using torronia.Toolkit.Collections;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// The main window's view model: the open project and its positions, the recently used files,
    /// and the requests for dialogs that the window serves through the events below. A request's
    /// answer flags start false and are read back once the event has been raised.
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        private const int RecentFilesCapacity = 10;
        // The survey is offered once, on leaving the program after its fifth start.
        private const int StartsBeforeSurvey = 5;

        /// <summary>
        /// The list from the settings is pushed in reverse in the constructor, so its first entry
        /// is pushed last and ends up on top.
        /// </summary>
        private readonly LimitedStack<string> recentFiles = new LimitedStack<string>(RecentFilesCapacity);
        private readonly RelayCommand removePositionCommand;
        private readonly RelayCommand clonePositionCommand;
        private Project project;
        private string fileName;
        private bool isDirty;
        private ProjectPosition selectedPosition;

        public MainViewModel()
        {
            Viewport3DViewModel = new Viewport3DViewModel();
            // Every viewport model change marks the project as changed; SelectedPosition and
            // SetProject undo this where the change came only from showing a position.
            Viewport3DViewModel.ModelChanged += (s, e) => isDirty = true;
            // Viewport errors are passed on with this view model as the sender, so the window has
            // one error event to serve.
            Viewport3DViewModel.ErrorOccured += (s, e) => ErrorOccured?.Invoke(this, e);
            SurveyDialogViewModel = new SurveyDialogViewModel();
            NewProjectCommand = new RelayCommand(p => NewProject());
            OpenProjectCommand = new RelayCommand(p => OpenProject(p as string));
            SaveProjectCommand = new RelayCommand(p => SaveProject());
            EditProjectSettingsCommand = new RelayCommand(p => EditProjectSettings());
            AddPositionCommand = new RelayCommand(p => AddPosition());
            // At least two positions are needed, so removing one never leaves the project empty;
            // the position count is read only when a position is selected.
            removePositionCommand = new RelayCommand(p => RemovePosition(), p => selectedPosition != null && project.Positions.Count > 1);
            clonePositionCommand = new RelayCommand(p => ClonePosition(), p => selectedPosition != null);
            ExitCommand = new RelayCommand(p => Exit());
            InitializeReportCommands();
            InitializeCalculationCommands();
            // Reversed so that the settings' first entry is pushed last and becomes the top of the
            // stack.
            foreach (string path in Enumerable.Reverse(ProgramSettings.Load().RecentFiles))
            {
                recentFiles.Push(path);
            }
            RecentlyUsedFiles = ListRecentFiles();
        }

        public event EventHandler<ShowEditorEventArgs> AddingPosition;
        public event EventHandler<ConfirmationEventArgs> AskingForConfirmation;
        public event EventHandler Closing;
        public event EventHandler<ShowEditorEventArgs> CreatingProject;
        public event EventHandler<CreateReportEventArgs> CreatingReport;
        public event EventHandler<OpenProjectEventArgs> OpeningProject;
        public event EventHandler<SaveProjectEventArgs> SavingProject;
        public event EventHandler<ShowViewEventArgs> ShowingSurvey;
        public event EventHandler<ErrorEventArgs> ErrorOccured;
        public event EventHandler<SaveChangesRequestEventArgs> ShowingSaveChangesRequest;
        public event EventHandler<ShowEditorEventArgs> EditingProjectSettings;
        public event EventHandler<CreateReportEventArgs> CreatingDxf;

        public Viewport3DViewModel Viewport3DViewModel { get; }
        public SurveyDialogViewModel SurveyDialogViewModel { get; }

        public ICommand NewProjectCommand { get; }
        /// <summary>
        /// With a path opens that file, without one asks the window for it.
        /// </summary>
        public ICommand OpenProjectCommand { get; }
        public ICommand SaveProjectCommand { get; }
        public ICommand EditProjectSettingsCommand { get; }
        public ICommand AddPositionCommand { get; }
        public ICommand RemovePositionCommand => removePositionCommand;
        public ICommand ClonePositionCommand => clonePositionCommand;
        public ICommand ExitCommand { get; }

        /// <summary>
        /// Newest first.
        /// </summary>
        public IList<RecentlyUsedFileViewModel> RecentlyUsedFiles { get; private set; }

        /// <summary>
        /// Null until a project is set; a read-only view, so positions are added and removed only
        /// through the commands here.
        /// </summary>
        public IList<ProjectPosition> Positions => project?.Positions.AsReadOnly();

        /// <summary>
        /// The position shown in the viewport.
        /// </summary>
        public ProjectPosition SelectedPosition
        {
            get { return selectedPosition; }
            set
            {
                // Showing another position changes nothing to save.
                bool dirty = isDirty;
                // Setting the viewport's position below raises its ModelChanged, which sets
                // isDirty; the value saved before is restored right after.
                SetProperty(ref selectedPosition, value);
                Viewport3DViewModel.ProjectPosition = value;
                isDirty = dirty;
                // Both commands depend on the selection, so the window must re-query them after
                // every change of it.
                removePositionCommand.RaiseCanExecuteChanged();
                clonePositionCommand.RaiseCanExecuteChanged();
            }
        }

        public string Country => project?.Country;

        /// <summary>
        /// Null sets up the start: a new project with one rectangular position. A path opens that
        /// project file.
        /// </summary>
        public void Initialize(string fileName)
        {
            // Opening a file given at start skips the start count, so only starts without a file
            // count towards the survey offer.
            if (fileName != null)
            {
                OpenProject(fileName);
                return;
            }
            ProgramSettings.Change(s => s.StartCount++);
            // No dialog is shown here; the dialog view model's defaults make the start project,
            // and it gets no file name.
            SetProject(CreateProject(new NewProjectDialogViewModel()), null);
        }

        private static Project CreateProject(NewProjectDialogViewModel settings)
        {
            var project = new Project { Name = settings.ProjectName, Country = settings.Country, Positions = new List<ProjectPosition>() };
            project.Positions.Add(settings.CreatePosition());
            return project;
        }

        /// <summary>
        /// Positions is announced before SelectedPosition is set, so the window already lists the
        /// new positions when the first one is selected.
        /// </summary>
        private void SetProject(Project newProject, string path)
        {
            project = newProject;
            // Null for a new project, so the first save offers no file name.
            fileName = path;
            OnPropertyChanged(nameof(Positions));
            SelectedPosition = project.Positions.FirstOrDefault();
            // Needed because the SelectedPosition setter restores the old project's flag, which
            // may still be true.
            isDirty = false;
            OnPropertyChanged(nameof(Country));
        }

        private void NewProject()
        {
            // Asked first, so a cancelled or failed save stops here before the new-project dialog
            // appears.
            if (!ConfirmDiscard())
            {
                return;
            }
            var settings = new NewProjectDialogViewModel();
            // The position settings are checked only after the user confirmed the dialog; on
            // invalid settings an error is shown and the current project stays.
            if (Edit(CreatingProject, settings) && CheckPosition(settings, "New project"))
            {
                SetProject(CreateProject(settings), null);
            }
        }

        private void OpenProject(string path)
        {
            if (!ConfirmDiscard())
            {
                return;
            }
            // Without a path the window is asked for one, starting from the current file name.
            if (path == null)
            {
                var request = new OpenProjectEventArgs(fileName);
                OpeningProject?.Invoke(this, request);
                if (!request.DoOpen)
                {
                    return;
                }
                path = request.FileName;
            }
            Project loaded;
            try
            {
                // On a failed load the error is shown and the current project stays, even if
                // ConfirmDiscard has already saved or dropped its changes.
                loaded = Project.Load(path);
            }
            catch (Exception ex)
            {
                ShowError(string.Format("The project {0} could not be opened:\n{1}", path, ex.Message), "Open project");
                return;
            }
            SetProject(loaded, path);
            // Only a project that loaded is put on the recent list.
            AddRecentFile(path);
        }

        /// <summary>
        /// Returns whether the project was written.
        /// </summary>
        private bool SaveProject()
        {
            // Every save goes through the window, which can confirm the current file name or
            // choose another; there is no save without that request.
            var request = new SaveProjectEventArgs(fileName);
            SavingProject?.Invoke(this, request);
            if (!request.DoSave)
            {
                return false;
            }
            try
            {
                project.Save(request.FileName);
            }
            catch (Exception ex)
            {
                ShowError(string.Format("The project could not be saved to {0}:\n{1}", request.FileName, ex.Message), "Save project");
                return false;
            }
            // The chosen name becomes the project's file name for later saves and for the open
            // dialog.
            fileName = request.FileName;
            isDirty = false;
            AddRecentFile(fileName);
            return true;
        }

        /// <summary>
        /// Returns false when unsaved changes must stay: the user cancelled, or saving did not
        /// happen.
        /// </summary>
        private bool ConfirmDiscard()
        {
            if (!isDirty)
            {
                return true;
            }
            var request = new SaveChangesRequestEventArgs("The project has unsaved changes. Do you want to save them?", "Save changes");
            ShowingSaveChangesRequest?.Invoke(this, request);
            // Cancel gives false; no Cancel and no DoSave means the changes are dropped and gives
            // true; DoSave gives true only when SaveProject wrote the file.
            return !request.Cancel && (!request.DoSave || SaveProject());
        }

        private void EditProjectSettings()
        {
            // The dialog edits a copy of the name and country; the project takes them back only
            // when the user confirmed.
            var settings = new ProjectSettingsDialogViewModel { ProjectName = project.Name, Country = project.Country };
            if (Edit(EditingProjectSettings, settings))
            {
                project.Name = settings.ProjectName;
                project.Country = settings.Country;
                isDirty = true;
                OnPropertyChanged(nameof(Country));
            }
        }

        private void AddPosition()
        {
            // The proposed name counts on from the current number of positions, so a project with
            // two positions proposes "Position 3".
            var settings = new NewPositionDialogViewModel { Name = "Position " + (project.Positions.Count + 1) };
            if (Edit(AddingPosition, settings) && CheckPosition(settings, "Add position"))
            {
                ProjectPosition position = settings.CreatePosition();
                project.Positions.Add(position);
                PositionsChanged(position);
            }
        }

        private void RemovePosition()
        {
            var request = new ConfirmationEventArgs(string.Format("Do you really want to remove the position \"{0}\"?", selectedPosition.Name), "Remove position", true);
            AskingForConfirmation?.Invoke(this, request);
            if (request.DoAction)
            {
                // Removing the position at index 2 of three leaves two, and Math.Min(2, 1) selects
                // the new last one; otherwise the position that moved into the removed one's index
                // is selected.
                int index = project.Positions.IndexOf(selectedPosition);
                project.Positions.RemoveAt(index);
                PositionsChanged(project.Positions.ElementAtOrDefault(Math.Min(index, project.Positions.Count - 1)));
            }
        }

        private void ClonePosition()
        {
            ProjectPosition clone = selectedPosition.Clone();
            clone.Name = selectedPosition.Name + " (copy)";
            // The copy is put right after the original.
            project.Positions.Insert(project.Positions.IndexOf(selectedPosition) + 1, clone);
            PositionsChanged(clone);
        }

        private void PositionsChanged(ProjectPosition select)
        {
            // Set before SelectedPosition, whose setter saves and restores isDirty, so the flag
            // stays true.
            isDirty = true;
            OnPropertyChanged(nameof(Positions));
            SelectedPosition = select;
        }

        /// <summary>
        /// Saves or drops unsaved changes as the user answers, then offers the survey once and
        /// lets the window close.
        /// </summary>
        private void Exit()
        {
            if (!ConfirmDiscard())
            {
                return;
            }
            // Read fresh from the settings, so the start count includes the increment made in
            // Initialize.
            ProgramSettings settings = ProgramSettings.Load();
            if (settings.StartCount >= StartsBeforeSurvey && !settings.SurveyShown)
            {
                // Marked as shown before the survey is raised, so it is offered only once even if
                // the program does not end normally afterwards.
                ProgramSettings.Change(s => s.SurveyShown = true);
                ShowingSurvey?.Invoke(this, new ShowViewEventArgs());
            }
            // Raised after the survey, and only when ConfirmDiscard let the exit go ahead.
            Closing?.Invoke(this, EventArgs.Empty);
        }

        private bool Edit(EventHandler<ShowEditorEventArgs> handler, object editor)
        {
            var request = new ShowEditorEventArgs(editor);
            handler?.Invoke(this, request);
            // False when nothing handles the request, so the caller then applies nothing.
            return request.ApplyChanges;
        }

        private bool CheckPosition(NewPositionDialogViewModel settings, string title)
        {
            if (!settings.IsValid)
            {
                ShowError("The lengths and the thickness must be greater than zero.", title);
            }
            // Read again rather than stored, so the result always matches what the error was
            // decided on.
            return settings.IsValid;
        }

        private void ShowError(string message, string title)
        {
            ErrorOccured?.Invoke(this, new ErrorEventArgs(message, title));
        }

        /// <summary>
        /// Puts the file on top of the list, removing its older entry, and keeps the list in the
        /// settings.
        /// </summary>
        private void AddRecentFile(string path)
        {
            // Full paths make entries comparable, and the case-insensitive match drops an older
            // entry that differs from the new one only in case.
            string fullPath = Path.GetFullPath(path);
            List<string> older = recentFiles.Where(p => !string.Equals(p, fullPath, StringComparison.OrdinalIgnoreCase)).ToList();
            recentFiles.Clear();
            // Pushed from last to first, so the kept entries keep their order beneath the new top
            // entry.
            for (int i = older.Count - 1; i >= 0; i--)
            {
                recentFiles.Push(older[i]);
            }
            recentFiles.Push(fullPath);
            // The stack is written to the settings after each change, so the list also holds for
            // the next start.
            ProgramSettings.Change(s => s.RecentFiles = recentFiles.ToList());
            RecentlyUsedFiles = ListRecentFiles();
            // RecentlyUsedFiles has no change notification of its own, so the new list is
            // announced here.
            OnPropertyChanged(nameof(RecentlyUsedFiles));
        }

        private IList<RecentlyUsedFileViewModel> ListRecentFiles()
        {
            return recentFiles.Select(p => new RecentlyUsedFileViewModel(p)).ToList();
        }
    }
}
