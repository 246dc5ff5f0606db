/*
 * Checks the tetrahedralizing component on a 1 by 2 by 3 box, fed either from the options
 * component or as a bare mesh. The tets array must index the output vertices, the outer triangles
 * must enclose volume 6 wound outward, and the tets must add up to the same volume. It also checks
 * that a false run input passes on the previous result untouched, and that a non-mesh input gives
 * an error and an empty output.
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
    public class MakeTetraTests
    {
        [Fact]
        public void TetrahedralizesAClosedBoxFromOptionsOrABareMesh()
        {
            var fromOptions = Solve(new FTetMesh(), true, Solve(new TetOptions(), Box(1, 2, 3), 0.001, 50, 0.2).GetOutput(0)[0]);
            var fromMesh = Solve(new FTetMesh(), true, Box(1, 2, 3));

            foreach (var component in new[] { fromOptions, fromMesh })
            {
                Assert.Equal("Created", component.Message);
                var mesh = (Mesh)component.GetOutput(0).Single();
                Assert.True(mesh.UserDictionary.TryGetValue("tets", out var tetObj));
                var tets = Assert.IsType<int[]>(tetObj);
                Assert.True(tets.Length > 0 && tets.Length % 4 == 0);
                Assert.All(tets, i => Assert.InRange(i, 0, mesh.Vertices.Count - 1));
                Assert.True(mesh.UserDictionary.TryGetInteger("outerTris", out var outerTris));
                Assert.Equal(mesh.Faces.Count, outerTris);
                Assert.True(mesh.UserDictionary.TryGetBool("tetShowing", out var showing) && !showing);

                // The surface is wound outward around the box's volume, and the tets fill it.
                Assert.Equal(6, SignedVolume(mesh, outerTris), 4);
                // Each tet's volume is the absolute triple product of its three edges from the
                // first vertex, divided by 6.
                var tetVolume = Enumerable.Range(0, tets.Length / 4).Sum(t =>
                {
                    Point3d a = mesh.Vertices[tets[4 * t]];
                    return Math.Abs(Triple(mesh.Vertices[tets[4 * t + 1]] - a, mesh.Vertices[tets[4 * t + 2]] - a, mesh.Vertices[tets[4 * t + 3]] - a)) / 6;
                });
                Assert.Equal(6, tetVolume, 4);
            }
            // The bare mesh takes the finer default edge length.
            Assert.True(((Mesh)fromMesh.GetOutput(0)[0]).Vertices.Count > ((Mesh)fromOptions.GetOutput(0)[0]).Vertices.Count);
        }

        [Fact]
        public void PassesOnTheLastResultWithoutReComputeAndRejectsOtherInput()
        {
            var component = Solve(new FTetMesh(), false, Box(1, 1, 1));
            // With run false and no earlier result, the output holds one null item.
            Assert.Null(component.GetOutput(0).Single());

            var result = Solve(component, true, Box(1, 1, 1)).GetOutput(0).Single();
            Assert.Same(result, Solve(component, false, Box(2, 2, 2)).GetOutput(0).Single());

            Solve(component, true, "not a mesh");
            Assert.Contains("No usable data received by Options input", component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            // The error leaves the output list empty, since ComputeData clears it and nothing is
            // set afterwards.
            Assert.Empty(component.GetOutput(0));
        }
    }
}
