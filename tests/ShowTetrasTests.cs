/*
 * Tests the ShowTets round trip on a box that Host has tetrahedralized. The mesh's UserDictionary
 * stores the tets as a flat int array, four vertex indices per tet, along with an outerTris count.
 * Turning the view on must add every tet face exactly once, and turning it off must keep only the
 * leading outerTris faces.
 */
using System.Linq;
using FTetWildGrasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static Tetra.Tests.Host;

namespace Tetra.Tests
{
    public class ShowTetrasTests
    {
        [Fact]
        public void ShowsEachTetFaceOnceAndHidesThemAgain()
        {
            var tetMesh = MakeTetra(Box(1, 1, 1), 0.3);
            tetMesh.UserDictionary.TryGetValue("tets", out var tetObj);
            var tets = (int[])tetObj;
            tetMesh.UserDictionary.TryGetInteger("outerTris", out var outerTris);

            var shown = (Mesh)Solve(new ShowTets(), tetMesh, true).GetOutput(0).Single();
            // Each face is reduced to its sorted vertex triple so winding is ignored. The distinct
            // count then catches a face shared by two tets being added twice.
            var faces = shown.Faces.Select(f => string.Join(" ", new[] { f.A, f.B, f.C }.OrderBy(i => i))).ToList();
            Assert.Equal(faces.Count, faces.Distinct().Count());
            // Dropping each vertex of a tet in turn yields its four faces. For tet 3 7 1 9,
            // skipping index 0 gives "1 7 9".
            for (int t = 0; t < tets.Length; t += 4)
                foreach (var skip in Enumerable.Range(0, 4))
                    Assert.Contains(string.Join(" ", tets.Skip(t).Take(4).Where((v, i) => i != skip).OrderBy(i => i)), faces);

            var hidden = (Mesh)Solve(new ShowTets(), shown, false).GetOutput(0).Single();
            Assert.Equal(outerTris, hidden.Faces.Count);
            // The hidden mesh must equal the first outerTris faces of the shown mesh, in the same
            // order.
            Assert.Equal(shown.Faces.Take(outerTris), hidden.Faces);
        }

        [Fact]
        public void RejectsAMeshWithoutTetData()
        {
            // A plain box has no tets entry, so the component errors instead of drawing.
            var component = Solve(new ShowTets(), Box(1, 1, 1), true);

            Assert.Equal("No tet data in the mesh. Please input a mesh with tetrahedral data.", component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            Assert.Empty(component.GetOutput(0));
        }
    }
}
