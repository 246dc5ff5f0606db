/*
 * Tests the options component. It packs the input mesh and three settings into a TetOpt and draws
 * a line preview: the box edges, the box grown by epsilon, then lines whose length follows the
 * edge length. Any setting outside its range yields exactly one error and no options.
 */
using System;
using System.Linq;
using FTetWildGrasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static Tetra.Tests.Host;

namespace Tetra.Tests
{
    public class TetraOptionsTests
    {
        [Fact]
        public void OutputsTheOptionsAndAPreviewOfTheEdgeLength()
        {
            var box = Box(2, 1, 2);
            // Inputs are given in the order mesh, epsilon, stop quality, edge length.
            var component = Solve(new TetOptions(), box, 0.01, 60, 0.1);

            var options = Assert.IsType<TetOpt>(component.GetOutput(0).Single());
            Assert.Same(box, options.Mesh);
            Assert.Equal((0.01, 60, 0.1), (options.Epsilon, options.StopQuality, options.EdgeLength));

            var lines = component.GetOutput(1).Cast<Line>().ToList();
            // 12 box edges, then 12 edges of the box inflated by epsilon.
            Assert.All(lines.Take(12), l => Assert.Contains((l.To - l.From).Length, new[] { 1.0, 2.0 }));
            // Growing by 0.01 on each side turns 1 into 1.02 and 2 into 2.02.
            Assert.All(lines.Skip(12).Take(12), l => Assert.Contains(Math.Round((l.To - l.From).Length, 6), new[] { 1.02, 2.02 }));
            // The grown box reaches one epsilon below X 0, so its lowest X is -0.01.
            Assert.Equal(-0.01, lines.Skip(12).Take(12).Min(l => l.From.X), 6);

            var slanted = lines.Skip(24).Where(l => l.From.Z != l.To.Z).ToList();
            Assert.NotEmpty(slanted);
            // Each non-horizontal preview line is three edge lengths long, 3 × 0.1 = 0.3.
            Assert.All(slanted, l => Assert.Equal(3 * 0.1, (l.To - l.From).Length, 6));
        }

        /// <summary>
        /// Each row pushes one setting out of range and keeps the other two inside theirs, so only
        /// that setting's message is expected.
        /// </summary>
        [Theory]
        [InlineData(0.5, 0.05, 50, "Epsilon, ε shoud be between 0.0001 and 0.1")]
        [InlineData(0.001, 0.001, 50, "EdgeLength shoud be between 0.005 and 0.5")]
        [InlineData(0.001, 0.05, 5000, "StopQuality shoud be between 10 and 2000")]
        public void RejectsASettingOutOfItsRange(double epsilon, double edgeLength, int stopQuality, string error)
        {
            var component = Solve(new TetOptions(), Box(1, 1, 1), epsilon, stopQuality, edgeLength);

            Assert.Equal(error, component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            Assert.Empty(component.GetOutput(0));
        }
    }
}
