/*
 * Converts tetrahedral meshes between Rhino meshes and two text formats, Gmsh MSH 2.2 and Abaqus
 * INP. Tetrahedra travel in a mesh's UserDictionary "tets" entry as a flat int array, four vertex
 * indices per tetrahedron. Write gathers each mesh in Meshes that has that entry, reshapes its
 * indices into rows of four, and passes them to the writer chosen by Type. Read parses FilePath
 * into one combined mesh. Type is set from the extension only by the path constructors, so with
 * the parameterless one Type and FilePath must be assigned first.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FTetWildWrap
{
  public enum FileType
  {
    none, msh, inp
  }
  public class TetMeshIO
  {
    public string FilePath { get; set; }
    /// <summary>
    /// Only written into a comment line of the INP heading; it is never read back.
    /// </summary>
    public string Units { get; set; } = "";
    public string Data { get; private set; }
    public FileType Type { get; set; }
    public List<Mesh> Meshes { get; set; } = new List<Mesh>();


    /// <summary>
    /// The parts are joined as given, so path must end with a separator and ext comes without its
    /// dot. The match is case-sensitive, and any other extension gives none, which makes Write
    /// throw and Read return false.
    /// </summary>
    public TetMeshIO(string path, string fileName, string ext)
    {
      FilePath = path + fileName + "." + ext;
      if (ext == "msh") Type = FileType.msh;
      else if (ext == "inp") Type = FileType.inp;
      else Type = FileType.none;
    }
    public TetMeshIO(string filePath)
    {
      // GetExtension keeps the leading dot, so ".msh" matches while ".MSH" falls to none.
      var ext = Path.GetExtension(filePath);
      if (ext == ".msh") Type = FileType.msh;
      else if (ext == ".inp") Type = FileType.inp;
      else Type = FileType.none;

      FilePath = filePath;
    }
    /// <summary>
    /// Leaves Type at none and FilePath null.
    /// </summary>
    public TetMeshIO() { }

    public void Write()
    {
      List<(Point3f[] vertices, int[,] tetras)> tets = new List<(Point3f[] vertices, int[,] tetras)>();

      foreach (var mesh in Meshes)
      {
        // Meshes without "tets" are skipped, and the cast below needs the stored value to be an
        // int[].
        if (mesh.UserDictionary.TryGetValue("tets", out var tetobj))
        {
          Point3f[] vertices = mesh.Vertices.ToArray();
          int[] tetIndices = (int[])tetobj;
          // One row per four indices; for example, 8 indices give 2 rows.
          int[,] tetras = new int[tetIndices.Length / 4, 4];

          for (int i = 0; i < tetIndices.Length; i += 4)
          {
            tetras[i / 4, 0] = tetIndices[i];
            tetras[i / 4, 1] = tetIndices[i + 1];
            tetras[i / 4, 2] = tetIndices[i + 2];
            tetras[i / 4, 3] = tetIndices[i + 3];
          }

          tets.Add((vertices, tetras));
        }
      }

      // The check comes before the switch, so when no mesh carries tets the missing data is
      // reported whatever Type is.
      if (tets.Count > 0)
      {
        switch (Type)
        {
          case FileType.msh:
            WriteMSH(tets);
            break;
          case FileType.inp:
            WriteINP(tets, Units);
            break;
          default:
            throw new Exception("File type " + Type.ToString() + " not supported");
        }
      }
      else throw new Exception("No Tetra data found in the input meshes");
    }
    /// <summary>
    /// Reads the file at FilePath as Write writes it: every mesh's nodes become the vertices and
    /// its tets the "tets" entry of one mesh. Returns false when Type is neither msh nor inp.
    /// </summary>
    public bool Read(out Mesh mesh)
    {
      mesh = new Mesh();
      List<int> tets = new List<int>();

      switch (Type)
      {
        case FileType.msh:
          ReadMSH(File.ReadAllLines(FilePath), mesh, tets);
          break;
        case FileType.inp:
          ReadINP(File.ReadAllLines(FilePath), mesh, tets);
          break;
        default:
          return false;
      }

      // The same entries as fTetWrap.GetTetMesh sets; the files hold no surface faces.
      mesh.UserDictionary.Set("outerTris", mesh.Faces.Count);
      mesh.UserDictionary.Set("tets", (IEnumerable<int>)tets.ToArray());
      mesh.UserDictionary.Set("tetShowing", false);
      return true;
    }

    void ReadMSH(string[] lines, Mesh mesh, List<int> tets)
    {
      // Nodes are numbered from 0 in the order they are written, so a node's number is its index.
      int nodes = Array.IndexOf(lines, "$Nodes") + 2;
      // The count follows "$Nodes" and node lines follow the count. With "$Nodes" at index 3, the
      // count is on 4 and the first node on 5.
      for (int i = nodes; i < nodes + int.Parse(lines[nodes - 1]); i++)
      {
        // Fields are split on single spaces and parsed invariantly; the leading node number is
        // discarded.
        var n = lines[i].Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        mesh.Vertices.Add(new Point3d(n[1], n[2], n[3]));
      }

      int elements = Array.IndexOf(lines, "$Elements") + 2;
      for (int i = elements; i < elements + int.Parse(lines[elements - 1]); i++)
      {
        // number, element type, tag count, the tags, then the nodes; type 4 is a tetrahedron.
        var e = lines[i].Split(' ').Select(int.Parse).ToArray();
        // Node indices begin after the tags. For "0 4 2 0 1 5 6 7 8", e[2] is 2, so 5 6 7 8 are
        // taken. Mesh-index tags are ignored, so every mesh's tets merge into one.
        if (e[1] == 4)
          tets.AddRange(e.Skip(3 + e[2]).Take(4));
      }
    }

    void ReadINP(string[] lines, Mesh mesh, List<int> tets)
    {
      // Holds the keyword line's text before its first comma, for example "*Element" from
      // "*Element, type=C3D4". Comment lines starting "**" also reset it, so the lines under them
      // are not parsed.
      string section = "";
      // The vertex count when the current part began. In a part after 10 vertices, element "1, 2,
      // 3, 4, 5" drops its number and becomes 11, 12, 13, 14.
      int offset = 0;

      foreach (var line in lines)
      {
        if (line.StartsWith("*"))
        {
          section = line.Split(',')[0];
          // Each part numbers its nodes from 1, so they follow the vertices of the parts before.
          if (section == "*Part")
            offset = mesh.Vertices.Count;
        }
        else if (section == "*Node")
        {
          // Leading spaces after commas are tolerated by the parse; the node number is discarded,
          // so vertices keep file order.
          var n = line.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
          mesh.Vertices.Add(new Point3d(n[1], n[2], n[3]));
        }
        else if (section == "*Element")
          tets.AddRange(line.Split(',').Skip(1).Select(x => int.Parse(x) - 1 + offset));
      }
    }

    /// <summary>
    /// Writes one mesh with 0-based node and element numbers and tags 0 and 1.
    /// </summary>
    void WriteMSH(Point3f[] vertices, int[,] tetras)
    {
      using (StreamWriter sw = new StreamWriter(FilePath))
      {
        sw.WriteLine("$MeshFormat");
        sw.WriteLine("2.2 0 8");
        sw.WriteLine("$EndMeshFormat");

        sw.WriteLine("$Nodes");
        sw.WriteLine(vertices.Length);

        {
          for (int i = 0; i < vertices.Length; i++)
            sw.WriteLine(FormattableString.Invariant($"{i} {vertices[i].X} {vertices[i].Y} {vertices[i].Z}"));
        }
        sw.WriteLine("$EndNodes");

        sw.WriteLine("$Elements");
        sw.WriteLine($"{tetras.GetLength(0)}");

        {
          for (int i = 0; i < tetras.GetLength(0); i++)
            sw.WriteLine($"{i} 4 2 0 1 {tetras[i, 0]} {tetras[i, 1]} {tetras[i, 2]} {tetras[i, 3]}");

        }
        sw.WriteLine("$EndElements");

      }
    }
    void WriteMSH(List<(Point3f[] vertices, int[,] tetras)> tetMeshes)
    {
      using (StreamWriter sw = new StreamWriter(FilePath))
      {
        sw.WriteLine("$MeshFormat");
        sw.WriteLine("2.2 0 8");
        sw.WriteLine("$EndMeshFormat");

        var vl = tetMeshes.Select(x => x.vertices.Length).ToList();
        // A leading zero makes vl[j] the vertex count of the previous mesh, so nodeOffset becomes
        // the running offset. For meshes with 10 and 8 vertices, mesh 1 nodes start at 10.
        vl.Insert(0, 0);
        sw.WriteLine("$Nodes");
        // The leading zero leaves the sum unchanged, so this is the total node count.
        sw.WriteLine(vl.Sum());

        int nodeOffset = 0;

        for (int j = 0; j < tetMeshes.Count; j++)
        {
          nodeOffset += vl[j];
          for (int i = 0; i < tetMeshes[j].vertices.Length; i++)
            sw.WriteLine(FormattableString.Invariant($"{i + nodeOffset} {tetMeshes[j].vertices[i].X} {tetMeshes[j].vertices[i].Y} {tetMeshes[j].vertices[i].Z}"));
        }
        sw.WriteLine("$EndNodes");

        var ll = tetMeshes.Select(x => x.tetras.GetLength(0)).ToList();
        // Same leading-zero trick: elemIndex becomes the running element count, so element numbers
        // continue across meshes.
        ll.Insert(0, 0);
        sw.WriteLine("$Elements");

        sw.WriteLine($"{ll.Sum()}");
        nodeOffset = 0;
        int elemIndex = 0;
        for (int j = 0; j < tetMeshes.Count; j++)
        {
          nodeOffset += vl[j];
          elemIndex += ll[j];
          // The first tag stores the mesh index j, and nodes shift to global numbers. After a
          // 10-vertex mesh, tet (0,1,2,3) becomes 10 11 12 13.
          for (int i = 0; i < tetMeshes[j].tetras.GetLength(0); i++)
            sw.WriteLine($"{i + elemIndex} 4 2 {j} 1 {tetMeshes[j].tetras[i, 0] + nodeOffset} {tetMeshes[j].tetras[i, 1] + nodeOffset} {tetMeshes[j].tetras[i, 2] + nodeOffset} {tetMeshes[j].tetras[i, 3] + nodeOffset}");
        }

        sw.WriteLine("$EndElements");

      }
    }

    /// <summary>
    /// Each mesh becomes its own part with 1-based local numbering.
    /// </summary>
    void WriteINP(List<(Point3f[] vertices, int[,] tetras)> tetMeshes, string units = "")
    {
      using (StreamWriter sw = new StreamWriter(FilePath))
      {
        sw.WriteLine("*Heading");
        sw.WriteLine("** Job name: Tetra export model");
        sw.WriteLine("** Generated by: Tetra for Rhino/Grasshopper");
        sw.WriteLine("** Units are " + units);
        sw.WriteLine("**");
        sw.WriteLine("** PARTS");
        sw.WriteLine("**");

        for (int i = 0; i < tetMeshes.Count; i++)
        {
          sw.WriteLine($"*Part, name=Part-{i + 1}");

          sw.WriteLine("*Node");

          for (int j = 0; j < tetMeshes[i].vertices.Length; j++)
            sw.WriteLine(FormattableString.Invariant($"{j + 1}, {tetMeshes[i].vertices[j].X:#.0#######}, {tetMeshes[i].vertices[j].Y:#.0#######}, {tetMeshes[i].vertices[j].Z:#.0#######}"));

          sw.WriteLine("*Element, type=C3D4");

          for (int j = 0; j < tetMeshes[i].tetras.GetLength(0); j++)
            sw.WriteLine($"{j + 1}, {tetMeshes[i].tetras[j, 0] + 1}, {tetMeshes[i].tetras[j, 1] + 1}, {tetMeshes[i].tetras[j, 2] + 1}, {tetMeshes[i].tetras[j, 3] + 1}");

          sw.WriteLine("*End Part");
          sw.WriteLine("**");
        }

        sw.WriteLine("**");
        sw.WriteLine("** ASSEMBLY");
        sw.WriteLine("**");
        sw.WriteLine("*Assembly, name=Assembly");
        sw.WriteLine("**");


        for (int i = 0; i < tetMeshes.Count; i++)
        {
          // Each part gets one instance without transform lines.
          sw.WriteLine($"*Instance, name=Part-{i + 1}-1, part=Part-{i + 1}");

          sw.WriteLine("*End Instance");

        }
        sw.WriteLine("**");
        sw.WriteLine("*End Assembly");
      }
    }
  }
}
