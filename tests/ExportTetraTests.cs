/*
 * Checks the export component and the TetMeshIO reader and writer on boxes tetrahedralized through
 * Host.MakeTetra. Meshes without tet data are skipped with a warning, or the export stops with an
 * error when none of them has any. Several meshes go into one file, with the second mesh's vertex
 * indices offset by the first mesh's vertex count. The format comes from the component's context
 * menu, and a written file reads back the same under any current culture.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FTetWildGrasshopper;
using FTetWildWrap;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static Tetra.Tests.Host;

namespace Tetra.Tests
{
    public class ExportTetraTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own empty
        /// temporary folder; the empty-folder assertion depends on that.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void ExportsTheTetMeshesToMshThenToInpChosenInTheMenu()
        {
            Mesh first = MakeTetra(Box(1, 1, 1), 0.5), second = MakeTetra(Box(2, 1, 1), 0.5);
            int Count(Mesh m, string key) { m.UserDictionary.TryGetValue(key, out var o); return ((int[])o).Length; }
            // The name out.txt still produces out.msh, because the extension is replaced by the
            // chosen format, which is msh until the menu changes it.
            var component = Solve(new SaveTets(), true, folder, "out.txt", new object[] { first, Box(1, 1, 1), second });

            Assert.Equal("Some of the selected mesh do not have tetrahedral data! They will be ignored.", component.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
            var msh = File.ReadAllLines(Path.Combine(folder, "out.msh")).ToList();
            Assert.Equal(first.Vertices.Count + second.Vertices.Count, int.Parse(msh[msh.IndexOf("$Nodes") + 1]));
            // The line after $Elements holds the element count, and the elements follow it, one
            // per line of space-separated integers.
            var elements = msh.Skip(msh.IndexOf("$Elements") + 2).Take(int.Parse(msh[msh.IndexOf("$Elements") + 1])).Select(l => l.Split(' ').Select(int.Parse).ToArray()).ToList();
            Assert.Equal((Count(first, "tets") + Count(second, "tets")) / 4, elements.Count);
            second.UserDictionary.TryGetValue("tets", out var secondTets);
            // The second mesh's first tet is the element at index (first mesh's tet ints) / 4. Its
            // fields after the first five are its vertex indices plus the first mesh's vertex
            // count.
            Assert.Equal(((int[])secondTets).Take(4).Select(i => i + first.Vertices.Count), elements[Count(first, "tets") / 4].Skip(5));

            var menu = new ContextMenuStrip();
            component.AppendAdditionalMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == ".inp Abaqus").PerformClick();
            Solve(component, true, folder, "out.txt", new object[] { first, second });
            var inp = File.ReadAllLines(Path.Combine(folder, "out.inp"));
            Assert.Equal(new[] { "*Part, name=Part-1", "*Part, name=Part-2" }, inp.Where(l => l.StartsWith("*Part")));
        }

        [Fact]
        public void WritesNothingWithoutATetMesh()
        {
            var component = Solve(new SaveTets(), true, folder, "out", new object[] { Box(1, 1, 1) });

            Assert.Equal("None of the selected mesh have tetrahedral data!", component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Theory]
        [InlineData(".msh")]
        [InlineData(".inp")]
        public void ReadsBackWhatItWrites(string extension)
        {
            Mesh first = MakeTetra(Box(1, 1, 1), 0.5), second = MakeTetra(Box(2, 1, 1), 0.5);
            var path = Path.Combine(folder, "tets" + extension);
            var culture = CultureInfo.CurrentCulture;
            Mesh read;
            try
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                new TetMeshIO(path) { Meshes = { first, second } }.Write();
                var invariant = File.ReadAllText(path);
                // A decimal comma changes neither the file nor what is read back.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                new TetMeshIO(path) { Meshes = { first, second } }.Write();
                Assert.Equal(invariant, File.ReadAllText(path));
                Assert.True(new TetMeshIO(path).Read(out read));
            }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Equal(first.Vertices.ToArray().Concat(second.Vertices.ToArray()).SelectMany(p => new[] { p.X, p.Y, p.Z }),
                         read.Vertices.ToArray().SelectMany(p => new[] { p.X, p.Y, p.Z }), new ToleranceComparer());
            first.UserDictionary.TryGetValue("tets", out var firstTets);
            second.UserDictionary.TryGetValue("tets", out var secondTets);
            read.UserDictionary.TryGetValue("tets", out var readTets);
            Assert.Equal(((int[])firstTets).Concat(((int[])secondTets).Select(i => i + first.Vertices.Count)), (int[])readTets);
            Assert.False(new TetMeshIO(Path.ChangeExtension(path, ".txt")).Read(out _));
        }

        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) => System.Math.Abs(a - b) < 1e-5;
            /// <summary>
            /// A constant hash sends every pair to Equals, so values within 1e-5 count as equal.
            /// </summary>
            public int GetHashCode(float f) => 0;
        }
    }
}
