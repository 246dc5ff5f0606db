using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Rhino;
using Rhino.Geometry;

using System.Linq;

namespace FTetWildWrap
{
  public static class fTetWrap
  {
    #region Dll Imports
    [DllImport(@"wildmeshing-rhino.dll")]
    static extern IntPtr MakeFTet(IntPtr verts, int vertsNum, IntPtr tris, int trisNum, int stopQuality = 10, int max_its = 80, int stage = 2, int stop_p = -1, double epsilon = 1E-3, double edge_length_r = 0.05, bool skip_simplify = false);

    [DllImport(@"wildmeshing-rhino.dll")]
    public static extern IntPtr Tetrahedralize(IntPtr tet);

    [DllImport(@"wildmeshing-rhino.dll")]
    static extern void GetTets(IntPtr tet, out IntPtr verts, out int vertsNum, out IntPtr tets, out int tetsNum, out IntPtr tris, out int trisNum, bool smoothOpenBoundary = false, bool floodFill = false, bool manifoldSurface = false, bool useInputForWn = true, bool correctSurfaceOrientation = false, bool allMesh = false);

    [DllImport(@"wildmeshing-rhino.dll")]
    static extern void GetSurface(IntPtr tet, out IntPtr verts, out int vertsNum, out IntPtr tris, out int trisNum, bool smoothOpenBoundary = false, bool floodFill = false, bool manifoldSurface = false, bool correctSurfaceOrientation = false, bool allMesh = false);

    [DllImport(@"wildmeshing-rhino.dll")]
    public static extern void DelTet(IntPtr tet);
    #endregion

    /// <summary>
    /// Returns an IntPtr that points to an unmanaged object
    /// Must call DelTet to remove unmanaged object at the end
    /// </summary>
    /// <param name="mesh"></param>
    /// <param name="epsilon"></param>
    /// <param name="stopQuality"></param>
    /// <param name="edgeLength"></param>
    /// <returns></returns>
    public static IntPtr MakeTetWithMesh(Mesh mesh, double epsilon = .01, int stopQuality = 100, double edgeLength = .05)
    {
      // The native mesher only takes triangles, so quads are split first; this changes the
      // caller's mesh in place.
      mesh.Faces.ConvertQuadsToTriangles();

      double[] vertices = new double[mesh.Vertices.Count * 3];
      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        vertices[i * 3] = mesh.Vertices[i].X;
        vertices[i * 3 + 1] = mesh.Vertices[i].Y;
        vertices[i * 3 + 2] = mesh.Vertices[i].Z;
      }

      int[] tris = new int[mesh.Faces.Count * 3];
      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        tris[i * 3] = mesh.Faces[i].A;
        tris[i * 3 + 1] = mesh.Faces[i].B;
        tris[i * 3 + 2] = mesh.Faces[i].C;
      }

      // An empty mesh throws here because vertices[0] is read only to get the element size.
      var vertsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(vertices[0]) * vertices.Length);
      Marshal.Copy(vertices, 0, vertsPtr, vertices.Length);

      var trisPtr = Marshal.AllocHGlobal(Marshal.SizeOf(tris[0]) * tris.Length);
      Marshal.Copy(tris, 0, trisPtr, tris.Length);

      // Counts are passed as vertices and triangles, e.g. 12 doubles become 4 vertices. The native
      // object keeps its own copy, so the two HGlobal buffers are freed once it is made.
      var tet = MakeFTet(vertsPtr, vertices.Length / 3, trisPtr, tris.Length / 3, stopQuality: stopQuality, epsilon: epsilon, edge_length_r: edgeLength, skip_simplify: false);
      Marshal.FreeHGlobal(vertsPtr);
      Marshal.FreeHGlobal(trisPtr);
      return tet;
    }

    /// <summary>
    /// Returns a Rhino Mesh of tetrahedra made by fTetWild
    /// Must call DelTet to remove unmanaged object at the end
    /// </summary>
    /// <param name="tet"></param>
    /// <returns></returns>
    public static Mesh GetTetMesh(IntPtr tet)
    {
      IntPtr vertsPtr = IntPtr.Zero;
      var vertsNum = 0;

      IntPtr tetsPtr = IntPtr.Zero;
      var tetsNum = 0;

      IntPtr trisPtr = IntPtr.Zero;
      var trisNum = 0;

      GetTets(tet, out vertsPtr, out vertsNum, out tetsPtr, out tetsNum, out trisPtr, out trisNum);

      double[] verts = new double[vertsNum];
      int[] tets = new int[tetsNum];
      // The native buffers are flat: verts holds x,y,z per vertex and tets holds four indices per
      // tetrahedron, so the counts returned are element counts, not vertex or tet counts.
      int[] tris = new int[trisNum];

      Marshal.Copy(vertsPtr, verts, 0, vertsNum);          // copying values from memory to new MD array
      Marshal.Copy(tetsPtr, tets, 0, tetsNum);          // copying values from memory to new MD array
      Marshal.Copy(trisPtr, tris, 0, trisNum);          // copying values from memory to new MD array

      Mesh m = new Mesh();

      for (int i = 0; i < verts.Length; i += 3)
      {
        m.Vertices.Add(new Point3d(verts[i], verts[i + 1], verts[i + 2]));
      }

      for (int i = 0; i < tris.Length; i += 3)
      {
        m.Faces.AddFace(tris[i], tris[i + 1], tris[i + 2]);
      }

      // Faces added so far are the outer surface; HideTets keeps only this many leading faces, so
      // nothing may be inserted before them.
      m.UserDictionary.Set("outerTris", m.Faces.Count);
      // Stored as the raw int array; ShowTets and TetMeshIO.Write cast it back to int[], so the
      // stored type must stay int[].
      m.UserDictionary.Set("tets", (IEnumerable<int>)tets);
      m.UserDictionary.Set("tetShowing", false);

      m.Normals.ComputeNormals();
      m.FaceNormals.ComputeFaceNormals();
      // Flips the face orientation of the surface returned by the native call, together with its
      // vertex and face normals.
      m.Flip(true, true, true);

      // The native side allocates these buffers, so they are released here after copying; the tet
      // handle itself still needs DelTet.
      Marshal.FreeCoTaskMem(vertsPtr);
      Marshal.FreeCoTaskMem(tetsPtr);
      Marshal.FreeCoTaskMem(trisPtr);

      return m;
    }

    /// <summary>
    /// Adds the faces of the Rhino Mesh Tetrahedras to the mesh faces at the end
    /// </summary>
    /// <param name="tetMesh"></param>
    /// <returns></returns>
    public static Mesh ShowTets(Mesh tetMesh)
    {
      // Runs only when tets are hidden and tet data exists; otherwise null is returned, so callers
      // must handle null.
      if (tetMesh.UserDictionary.TryGetBool("tetShowing", out bool showing) && !showing && tetMesh.UserDictionary.TryGetValue("tets", out var tetObj))
      {
        // Faces are keyed by their vertex set so a shared face between two tets, or one on the
        // outer surface, is added only once whatever its winding.
        HashSet<HashSet<int>> faces = new HashSet<HashSet<int>>(HashSet<int>.CreateSetComparer());
        foreach (var f in tetMesh.Faces)
        {
          faces.Add(new HashSet<int>() { f.A, f.B, f.C });
        }

        int[] tets = (int[])tetObj;

        for (int i = 0; i < tets.Length; i += 4)
        {
          // The four triangles are the faces of tet (a,b,c,d), wound so each points the same way
          // relative to the tet.
          if (faces.Add(new HashSet<int>() { tets[i + 1], tets[i], tets[i + 2] }))
          {
            tetMesh.Faces.AddFace(tets[i + 1], tets[i], tets[i + 2]);
          }

          if (faces.Add(new HashSet<int>() { tets[i], tets[i + 1], tets[i + 3] }))
          {
            tetMesh.Faces.AddFace(tets[i], tets[i + 1], tets[i + 3]);
          }

          if (faces.Add(new HashSet<int>() { tets[i + 1], tets[i + 2], tets[i + 3] }))
          {
            tetMesh.Faces.AddFace(tets[i + 1], tets[i + 2], tets[i + 3]);
          }

          if (faces.Add(new HashSet<int>() { tets[i + 2], tets[i], tets[i + 3] }))
          {
            tetMesh.Faces.AddFace(tets[i + 2], tets[i], tets[i + 3]);
          }
        }

        tetMesh.UserDictionary.Set("tetShowing", true);

        return tetMesh;
      }
      return null;
    }

    /// <summary>
    /// Removes the Rhino Mesh Tetrahedras from the mesh faces at the end
    /// </summary>
    /// <param name="tetMesh"></param>
    /// <returns></returns>
    public static Mesh HideTets(Mesh tetMesh)
    {
      if (tetMesh.UserDictionary.TryGetBool("tetShowing", out bool showing))
      {
        if (showing && tetMesh.UserDictionary.TryGetInteger("outerTris", out int outerTrisNum))
        {
          // The original is left unchanged; a copy is rebuilt with only the first outerTris faces,
          // which were the surface faces stored before any tet faces.
          var verts = tetMesh.Vertices.ToArray();
          var outerTris = new MeshFace[outerTrisNum];
          Array.Copy(tetMesh.Faces.ToArray(), outerTris, outerTrisNum);

          var m = tetMesh.DuplicateMesh();

          m.Faces.Destroy();
          m.Vertices.Destroy();

          m.Vertices.AddVertices(verts);
          m.Faces.AddFaces(outerTris);
          m.Normals.ComputeNormals();
          m.FaceNormals.ComputeFaceNormals();
          m.UserDictionary.Set("tetShowing", false);

          return m;
        }
      }
      return null;
    }
  }
}
