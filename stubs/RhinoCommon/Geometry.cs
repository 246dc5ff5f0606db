// Stand-in for RhinoCommon's Rhino.Geometry and Rhino.Collections (the Rhino CAD host is not
// rebuilt): only the members that Tetra and its example host call, doing their plain work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Collections
{
    /// <summary>Keeps each value as the very object it is given.</summary>
    public class ArchivableDictionary
    {
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        public void Set(string key, IEnumerable<int> value) => entries[key] = value;
        public void Set(string key, int value) => entries[key] = value;
        public void Set(string key, bool value) => entries[key] = value;

        public bool TryGetValue(string key, out object value) => entries.TryGetValue(key, out value);

        public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
        public bool TryGetInteger(string key, out int value) => TryGet(key, out value);

        private bool TryGet<T>(string key, out T value)
        {
            value = default;
            if (!entries.TryGetValue(key, out var o) || !(o is T t))
                return false;
            value = t;
            return true;
        }

        internal ArchivableDictionary Duplicate()
        {
            var d = new ArchivableDictionary();
            foreach (var e in entries)
                d.entries.Add(e.Key, e.Value);
            return d;
        }
    }
}

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public struct Point3f
    {
        public float X, Y, Z;
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    }

    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        internal static Vector3d Cross(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        internal Vector3d Unit => Length > 0 ? new Vector3d(X / Length, Y / Length, Z / Length) : this;
        internal Vector3d Reversed => new Vector3d(-X, -Y, -Z);
    }

    public struct Line
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public Vector3d Diagonal => Max - Min;

        public void Inflate(double amount)
        {
            Min = new Point3d(Min.X - amount, Min.Y - amount, Min.Z - amount);
            Max = new Point3d(Max.X + amount, Max.Y + amount, Max.Z + amount);
        }

        /// <summary>The 12 edges: 4 of the bottom face, 4 of the top face, 4 vertical ones.</summary>
        public Line[] GetEdges()
        {
            var c = new Point3d[8];
            for (int i = 0; i < 8; i++)
                c[i] = new Point3d((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z);
            var edges = new List<Line>();
            for (int i = 0; i < 8; i++)
                for (int bit = 1; bit < 8; bit <<= 1)
                    if ((i & bit) == 0)
                        edges.Add(new Line(c[i], c[i | bit]));
            return edges.ToArray();
        }
    }

    /// <summary>A triangle has C == D.</summary>
    public struct MeshFace
    {
        public int A, B, C, D;
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public bool IsQuad => C != D;
    }

    public class MeshVertexList
    {
        private readonly List<Point3f> points = new List<Point3f>();
        public int Count => points.Count;
        public Point3f this[int index] => points[index];
        public void Add(Point3d p) => points.Add(new Point3f((float)p.X, (float)p.Y, (float)p.Z));
        public void AddVertices(IEnumerable<Point3f> vertices) => points.AddRange(vertices);
        public Point3f[] ToArray() => points.ToArray();
        public void Destroy() => points.Clear();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        internal readonly List<MeshFace> faces = new List<MeshFace>();
        public int Count => faces.Count;
        public MeshFace this[int index] => faces[index];
        public void AddFace(int a, int b, int c) => faces.Add(new MeshFace(a, b, c));
        public void AddFace(int a, int b, int c, int d) => faces.Add(new MeshFace(a, b, c, d));
        public void AddFaces(IEnumerable<MeshFace> newFaces) => faces.AddRange(newFaces);
        public MeshFace[] ToArray() => faces.ToArray();
        public void Destroy() => faces.Clear();

        /// <summary>Splits each quad ABCD into ABC and ACD.</summary>
        public void ConvertQuadsToTriangles()
        {
            var split = faces.SelectMany(f => f.IsQuad ? new[] { new MeshFace(f.A, f.B, f.C), new MeshFace(f.A, f.C, f.D) } : new[] { f }).ToList();
            faces.Clear();
            faces.AddRange(split);
        }

        public IEnumerator<MeshFace> GetEnumerator() => faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceNormalList
    {
        private readonly Mesh mesh;
        internal readonly List<Vector3d> normals = new List<Vector3d>();
        internal MeshFaceNormalList(Mesh mesh) { this.mesh = mesh; }

        /// <summary>The unit normal of each face, by the right-hand rule on its winding.</summary>
        public bool ComputeFaceNormals()
        {
            normals.Clear();
            foreach (var f in mesh.Faces)
            {
                Point3d a = mesh.Vertices[f.A], b = mesh.Vertices[f.B], c = mesh.Vertices[f.C], d = mesh.Vertices[f.D];
                normals.Add(Vector3d.Cross(c - a, d - b).Unit);
            }
            return true;
        }
    }

    public class MeshVertexNormalList
    {
        private readonly Mesh mesh;
        internal readonly List<Vector3d> normals = new List<Vector3d>();
        internal MeshVertexNormalList(Mesh mesh) { this.mesh = mesh; }

        /// <summary>Each vertex gets the normalized sum of the normals of the faces around it.</summary>
        public bool ComputeNormals()
        {
            mesh.FaceNormals.ComputeFaceNormals();
            var sums = new Vector3d[mesh.Vertices.Count];
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                var f = mesh.Faces[i];
                var n = mesh.FaceNormals.normals[i];
                foreach (var v in f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C })
                    sums[v] = new Vector3d(sums[v].X + n.X, sums[v].Y + n.Y, sums[v].Z + n.Z);
            }
            normals.Clear();
            normals.AddRange(sums.Select(s => s.Unit));
            return true;
        }
    }

    public class Mesh
    {
        public Mesh()
        {
            Normals = new MeshVertexNormalList(this);
            FaceNormals = new MeshFaceNormalList(this);
        }

        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();
        public MeshVertexNormalList Normals { get; }
        public MeshFaceNormalList FaceNormals { get; }
        public Rhino.Collections.ArchivableDictionary UserDictionary { get; private set; } = new Rhino.Collections.ArchivableDictionary();

        public Mesh DuplicateMesh()
        {
            // The copy gets no vertex or face normals, unlike RhinoCommon's DuplicateMesh, which
            // copies them.
            var m = new Mesh { UserDictionary = UserDictionary.Duplicate() };
            m.Vertices.AddVertices(Vertices.ToArray());
            m.Faces.AddFaces(Faces);
            return m;
        }

        public BoundingBox GetBoundingBox(bool accurate)
        {
            // The accurate argument is ignored. A mesh with no vertices makes Min throw
            // InvalidOperationException, where RhinoCommon returns an invalid box.
            var v = Vertices.ToArray();
            return new BoundingBox(new Point3d(v.Min(p => p.X), v.Min(p => p.Y), v.Min(p => p.Z)),
                                   new Point3d(v.Max(p => p.X), v.Max(p => p.Y), v.Max(p => p.Z)));
        }

        /// <summary>Reverses the asked-for normals and, with faceOrientation, each face's winding.</summary>
        public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
        {
            for (int i = 0; vertexNormals && i < Normals.normals.Count; i++)
                Normals.normals[i] = Normals.normals[i].Reversed;
            for (int i = 0; faceNormals && i < FaceNormals.normals.Count; i++)
                FaceNormals.normals[i] = FaceNormals.normals[i].Reversed;
            if (faceOrientation)
                for (int i = 0; i < Faces.Count; i++)
                {
                    var f = Faces[i];
                    Faces.faces[i] = f.IsQuad ? new MeshFace(f.A, f.D, f.C, f.B) : new MeshFace(f.A, f.C, f.B);
                }
        }
    }
}
