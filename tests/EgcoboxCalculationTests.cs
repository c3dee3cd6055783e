/*
 * Runs whole calculations through the main view model and checks the numbers against hand formulas
 * for a cantilever slab. Each test starts the program, adds a connection along one slab edge and
 * some loads, runs the calculate command and reads the reactions and deflections of the result
 * view models. Index 0 of the load combination results is the ultimate limit state and index 1 the
 * serviceability state, and the assertions allow about 10 to 15 percent around the beam formulas.
 * Errors reported by the view model are gathered in one list that each test checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelvoZo.Egcobox.Entities;
using TelvoZo.Egcobox.UI.ViewModels;
using Xunit;

namespace Tests
{
    public class EgcoboxCalculationTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "EgcoboxCalculationTests" + Guid.NewGuid().ToString("N"));
        private readonly List<string> errors = new List<string>();

        public EgcoboxCalculationTests()
        {
            // The settings file path is static, so every instance points it at its own temporary
            // folder, keeping the user's settings untouched.
            ProgramSettings.FilePath = Path.Combine(dir, "Settings.xml");
        }

        public void Dispose()
        {
            // This class never creates the folder itself, so it is deleted only if the program
            // wrote something there.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>
        /// The program's start: one 4000 x 1500 x 200 mm position, here with an Egcobox
        /// connection along its edge at y = 0, so the slab is a 1.5 m cantilever.
        /// </summary>
        private MainViewModel StartWithCantilever()
        {
            var vm = new MainViewModel();
            vm.ErrorOccured += (s, e) => errors.Add(e.ErrorMsg);
            // A null file name starts a new, unsaved project instead of opening one.
            vm.Initialize(null);
            vm.Viewport3DViewModel.AddEgcoboxConnection(vm.SelectedPosition.BalconyPlate.Outline.GetEdge(0));
            return vm;
        }

        private static ReactionPointViewModel AtMiddle(LoadCombinationResultViewModel result)
        {
            // The reaction nearest x = 2000 mm, the middle of the 4000 mm edge, is the one least
            // disturbed by the slab corners.
            return result.Reactions.OrderBy(r => Math.Abs(r.XValue - 2000)).First();
        }

        [Fact]
        public void UniformLoadOnACantileverGivesItsMomentAtTheConnectionAndSagsMostAtTheFreeEdge()
        {
            MainViewModel vm = StartWithCantilever();
            Viewport3DViewModel vp = vm.Viewport3DViewModel;
            // The area load covers the whole 4000 x 1500 mm slab.
            vp.AddAreaLoad(0, 0, 4000, 1500);
            vm.CalculatePositionCommand.Execute(null);

            Assert.Empty(errors);
            Assert.Equal(Viewport3DViewType.ResultSectionsView, vp.CurrentView);
            Assert.Single(vp.SectionResults);
            Assert.NotEmpty(vp.FiniteElements);
            Assert.Equal(2, vp.LoadCombinationResults.Count);
            Assert.Same(vp.LoadCombinationResults[0], vp.SelectedLoadCombinationResult);
            // ULS: (1.35 * 25 kN/m³ * 0.2 m + 1.5 * 4 kN/m²) * (1.5 m)² / 2, hogging.
            double q = 1.35 * 5 + 1.5 * 4;
            // With q = 6.75 + 6 = 12.75 kN/m the expected moment is about -12.75 * 2.25 / 2 =
            // -14.34 kNm/m and the shear about 12.75 * 1.5 = 19.1 kN/m, each within 10 percent.
            ReactionPointViewModel middle = AtMiddle(vp.LoadCombinationResults[0]);
            Assert.InRange(middle.MomentValue, -1.1 * q * 1.5 * 1.5 / 2, -0.9 * q * 1.5 * 1.5 / 2);
            Assert.InRange(middle.ShearForceValue, 0.9 * q * 1.5, 1.1 * q * 1.5);
            Assert.True(middle.IsEgcoboxSupportNode);
            // SLS: (25 kN/m³ * 0.2 m + 4 kN/m²), so the two combinations differ by their factors alone.
            Assert.Equal(q / 9, middle.MomentValue / AtMiddle(vp.LoadCombinationResults[1]).MomentValue, 2);
            // The largest downward deflection must lie on the free edge, y = 1500 mm, and
            // GetDeflection for the mesh node at that spot must return the very same view model.
            DeflectionPointViewModel sag = vp.LoadCombinationResults[1].MaxNegDeflection;
            Assert.Equal(1500, sag.YValue, 3);
            Assert.Same(sag, vp.LoadCombinationResults[1].GetDeflection(vp.FiniteElements.SelectMany(e => e.Nodes)
                .First(n => n.XValue == sag.XValue && n.YValue == sag.YValue).Node));
        }

        [Fact]
        public void MovingALoadDropsTheResultsAndTheNextCalculationFollowsIt()
        {
            MainViewModel vm = StartWithCantilever();
            Viewport3DViewModel vp = vm.Viewport3DViewModel;
            // The first point load sits 700 mm from the supported edge; it is later replaced by
            // one on the free edge, y = 1500, where its lever arm is longer.
            vp.AddPointLoad(2000, 700);
            vm.CalculatePositionCommand.Execute(null);
            LoadCombinationResultViewModel near = vp.SelectedLoadCombinationResult;

            vp.SelectedLoad = vp.Loads.Single();
            // Removing a load must drop the stale results and their selection at once, before any
            // new calculation.
            vp.RemoveLoadCommand.Execute(null);
            Assert.Empty(vp.LoadCombinationResults);
            Assert.Null(vp.SelectedLoadCombinationResult);
            vp.AddPointLoad(2000, 1500);
            vm.CalculatePositionCommand.Execute(null);

            LoadCombinationResultViewModel far = vp.SelectedLoadCombinationResult;
            // The longer lever arm must give a hogging moment at least 0.1 larger and a deeper
            // downward deflection.
            Assert.True(AtMiddle(far).MomentValue < AtMiddle(near).MomentValue - 0.1);
            Assert.True(far.MaxNegDeflection.DeflectionValue < near.MaxNegDeflection.DeflectionValue);
            Assert.Empty(errors);
        }

        [Fact]
        public void ConnectionAlongASlantedEdgeCarriesItsShareOfTheSlabPerMetre()
        {
            var vm = new MainViewModel();
            vm.ErrorOccured += (s, e) => errors.Add(e.ErrorMsg);
            vm.Initialize(null);
            Viewport3DViewModel vp = vm.Viewport3DViewModel;
            // A parallelogram: the slab's first edge turned to (0, 0)-(4000, 700), the free edge with it.
            vp.SelectedNode = vp.Nodes[2];
            vp.SelectedNode.YValue = 2200;
            vp.SelectedNode = vp.Nodes[1];
            vp.SelectedNode.YValue = 700;
            vp.AddEgcoboxConnection(vm.SelectedPosition.BalconyPlate.Outline.GetEdge(0));
            vm.CalculatePositionCommand.Execute(null);

            Assert.Empty(errors);
            // SLS self-weight: 25 kN/m³ * 0.2 m over the span across the edge, 1.5 m * cos(atan(700 / 4000)).
            double v = 5 * 1.5 * Math.Cos(Math.Atan2(700, 4000));
            // Only inner supported nodes, 1000 to 3000 mm along x, are checked, away from the edge
            // ends.
            var inner = vp.LoadCombinationResults[1].Reactions.Where(r => r.IsEgcoboxSupportNode && r.XValue > 1000 && r.XValue < 3000).ToList();
            Assert.NotEmpty(inner);
            Assert.All(inner, r => Assert.InRange(r.ShearForceValue / v, 0.85, 1.15));
        }

        [Fact]
        public void ProjectCalculationReportsASlabNothingHoldsAndKeepsTheOthersResults()
        {
            MainViewModel vm = StartWithCantilever();
            // The added position gets no connection, so nothing holds that slab and its
            // calculation must fail.
            vm.AddingPosition += (s, e) => e.ApplyChanges = true;
            vm.AddPositionCommand.Execute(null);
            ProjectPosition loose = vm.SelectedPosition;
            vm.SelectedPosition = vm.Positions[0];
            vm.CalculateProjectCommand.Execute(null);

            // The project calculation reports exactly one error, naming the unsupported position,
            // yet keeps both result sets of the first one.
            Assert.Contains(loose.Name, Assert.Single(errors));
            Assert.Equal(2, vm.Viewport3DViewModel.LoadCombinationResults.Count);
            vm.SelectedPosition = loose;
            Assert.Empty(vm.Viewport3DViewModel.LoadCombinationResults);
            Assert.Empty(vm.Viewport3DViewModel.FiniteElements);
            vm.SelectedPosition = vm.Positions[0];
            Assert.Equal(2, vm.Viewport3DViewModel.LoadCombinationResults.Count);

            // The position alone fails the same way.
            vm.SelectedPosition = loose;
            vm.CalculatePositionCommand.Execute(null);
            Assert.Equal(2, errors.Count);
            // The failed calculation of the single position adds a second error and leaves no
            // result selected.
            Assert.Null(vm.Viewport3DViewModel.SelectedLoadCombinationResult);
        }
    }
}
