using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TelvoZo.Egcobox.Entities;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// Calculation of the selected position or of every position through FePlate. Results are
    /// kept per position, shown while it is selected and dropped when its model changes; a
    /// failed calculation is reported through ErrorOccured and leaves the position without
    /// results.
    /// </summary>
    public partial class MainViewModel
    {
        private readonly Dictionary<ProjectPosition, PositionCalculationResult> results = new Dictionary<ProjectPosition, PositionCalculationResult>();
        private bool switchingPosition;

        public ICommand CalculatePositionCommand { get; private set; }
        public ICommand CalculateProjectCommand { get; private set; }

        private void InitializeCalculationCommands()
        {
            var calculatePosition = new RelayCommand(p => Calculate(new[] { selectedPosition }), p => selectedPosition != null);
            CalculatePositionCommand = calculatePosition;
            CalculateProjectCommand = new RelayCommand(p => Calculate(project.Positions), p => project != null);
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SelectedPosition)) calculatePosition.RaiseCanExecuteChanged();
            };
            // Setting the viewport's position announces it before its ModelChanged, which then
            // means another position is shown; any other ModelChanged is an edit.
            Viewport3DViewModel.PropertyChanged += (s, e) => switchingPosition |= e.PropertyName == nameof(Viewport3DViewModel.ProjectPosition);
            Viewport3DViewModel.ModelChanged += (s, e) =>
            {
                ProjectPosition shown = Viewport3DViewModel.ProjectPosition;
                if (switchingPosition && shown != null && results.TryGetValue(shown, out PositionCalculationResult kept)) Viewport3DViewModel.ShowResults(kept);
                else if (!switchingPosition && shown != null) results.Remove(shown);
                switchingPosition = false;
            };
        }

        private void Calculate(IEnumerable<ProjectPosition> positions)
        {
            var errors = new List<string>();
            foreach (ProjectPosition position in positions.ToList())
            {
                results.Remove(position);
                try
                {
                    results[position] = PositionCalculation.Calculate(position);
                }
                catch (Exception ex)
                {
                    errors.Add(string.Format("{0}: {1}", position.Name, ex.Message));
                }
            }
            PositionCalculationResult shown = null;
            if (selectedPosition != null) results.TryGetValue(selectedPosition, out shown);
            Viewport3DViewModel.ShowResults(shown);
            if (shown != null) Viewport3DViewModel.CurrentView = Viewport3DViewType.ResultSectionsView;
            if (errors.Count > 0) ShowError("The calculation failed for\n" + string.Join("\n", errors), "Calculation");
        }
    }
}
