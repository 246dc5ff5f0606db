using System.Linq;
using FTetWildGrasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Tetra.Tests
{
    // Does Grasshopper's part for the tests: meshes to feed in and components to solve.
    static class Host
    {
        /// <summary>A closed box from the origin to (x, y, z), made of six outward-wound quads.</summary>
        internal static Mesh Box(double x, double y, double z)
        {
            var box = new Mesh();
            for (int i = 0; i < 8; i++)
                box.Vertices.Add(new Point3d((i & 1) * x, (i >> 1 & 1) * y, (i >> 2 & 1) * z));
            foreach (var f in new[] { (0, 2, 3, 1), (4, 5, 7, 6), (0, 1, 5, 4), (2, 6, 7, 3), (0, 4, 6, 2), (1, 3, 7, 5) })
                box.Faces.AddFace(f.Item1, f.Item2, f.Item3, f.Item4);
            return box;
        }

        /// <summary>Sets the inputs in order (an array for a list input), then solves.</summary>
        internal static T Solve<T>(T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
                component.SetInput(i, inputs[i] as object[] ?? new[] { inputs[i] });
            component.ComputeData();
            return component;
        }

        internal static Mesh MakeTetra(Mesh mesh, double edgeLength) =>
            (Mesh)Solve(new FTetMesh(), true, Solve(new TetOptions(), mesh, 0.001, 50, edgeLength).GetOutput(0)[0]).GetOutput(0)[0];

        /// <summary>Volume enclosed by the first faces, positive when they are wound outward.</summary>
        internal static double SignedVolume(Mesh mesh, int faceCount) =>
            mesh.Faces.Take(faceCount).Sum(f => Triple(mesh.Vertices[f.A] - default(Point3d), mesh.Vertices[f.B] - default(Point3d), mesh.Vertices[f.C] - default(Point3d))) / 6;

        internal static double Triple(Vector3d a, Vector3d b, Vector3d c) =>
            a.X * (b.Y * c.Z - b.Z * c.Y) - a.Y * (b.X * c.Z - b.Z * c.X) + a.Z * (b.X * c.Y - b.Y * c.X);
    }
}
