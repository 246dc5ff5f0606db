// Does Grasshopper's and Rhino's part for a user: lists the plug-in, reads a mesh from an OBJ file
// and solves TetraOptions, MakeTetra, ShowTetras and ExportTetra one after the other.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FTetWildGrasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// The first four arguments are required; epsilon, stopQuality and edgeLength are optional
        /// but positional, so edgeLength can only be given after the other two.
        /// </summary>
        const string Usage = "usage: Example.exe mesh.obj folder name msh|inp [epsilon [stopQuality [edgeLength]]]";

        /// <summary>
        /// Returns 2 for bad arguments, 1 as soon as a component reports an error, and 0 once the
        /// export has run.
        /// </summary>
        static int Main(string[] args)
        {
            // Four to seven arguments are accepted, and the fourth must be exactly msh or inp,
            // since it later picks both the export menu item and the file extension.
            if (args.Length < 4 || args.Length > 7 || (args[3] != "msh" && args[3] != "inp"))
            {
                Console.WriteLine(Usage);
                return 2;
            }

            // As Grasshopper loads the plug-in: its info and one of each component class.
            var info = new FTetWildGrasshopperInfo();
            Console.WriteLine($"{info.Name} by {info.AuthorName}, icon {info.Icon.Width}x{info.Icon.Height}");
            // Every concrete GH_Component subclass in the plug-in's assembly is built through its
            // parameterless constructor; the Single calls below throw unless exactly one instance
            // of each needed type is found.
            var components = info.GetType().Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            foreach (var c in components)
                Console.WriteLine($"  {c.Name} ({c.NickName}) {c.Category}/{c.SubCategory}, icon {c.Icon_24x24.Width}x{c.Icon_24x24.Height}");

            var mesh = ReadObj(args[0]);
            Console.WriteLine($"{args[0]}: {Describe(new List<object> { mesh })}");

            var options = components.OfType<TetOptions>().Single();
            var make = components.OfType<FTetMesh>().Single();
            var show = components.OfType<ShowTets>().Single();
            var export = components.OfType<SaveTets>().Single();

            // An input left out of the command line keeps its registered default.
            options.SetInput(0, mesh);
            // Argument i goes to input i - 3: epsilon goes to input 1 and edgeLength to input 3 as
            // doubles, and stopQuality goes to input 2 as an int. Parsing uses the invariant
            // culture, so 0.001 reads the same on a decimal-comma system; a stopQuality such as
            // 50.5 throws FormatException.
            for (int i = 4; i < args.Length; i++)
                options.SetInput(i - 3, i == 5 ? (object)int.Parse(args[i]) : double.Parse(args[i], CultureInfo.InvariantCulture));
            if (!Solve(options, 2))
                return 1;

            make.SetInput(0, true);
            // Input 0 set to true lets the component run; input 1 gets the first item that the
            // options component put on its output 0.
            make.SetInput(1, options.GetOutput(0)[0]);
            if (!Solve(make, 1))
                return 1;

            // The show component is solved twice, with true and then false; the export below takes
            // the output of the second run.
            foreach (var visible in new[] { true, false })
            {
                show.SetInput(0, make.GetOutput(0)[0]);
                show.SetInput(1, visible);
                if (!Solve(show, 1))
                    return 1;
            }

            // The export format has no input. It is picked by clicking the menu item whose text
            // starts with .msh or .inp, before the component is solved; First throws if no item
            // matches.
            var menu = new ContextMenuStrip();
            export.AppendAdditionalMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().First(item => item.Text.StartsWith("." + args[3])).PerformClick();
            export.SetInput(0, true);
            export.SetInput(1, args[1]);
            export.SetInput(2, args[2]);
            export.SetInput(3, show.GetOutput(0)[0]);
            if (!Solve(export, 0))
                return 1;
            // The path is rebuilt here from the arguments, not read from the component: folder
            // out, name tets.txt and msh give out/tets.msh, made absolute against the current
            // directory.
            Console.WriteLine($"  wrote {Path.GetFullPath(Path.ChangeExtension(Path.Combine(args[1], args[2]), args[3]))}");
            return 0;
        }

        /// <summary>Solves the component and prints its outputs, Message and runtime messages; false on an error.</summary>
        static bool Solve(GH_Component component, int outputs)
        {
            component.ComputeData();
            Console.WriteLine($"{component.Name}:");
            for (int i = 0; i < outputs; i++)
                Console.WriteLine($"  output {i}: {Describe(component.GetOutput(i))}");
            if (component.Message != null)
                Console.WriteLine($"  message: {component.Message}");
            foreach (var level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
                foreach (var text in component.RuntimeMessages(level))
                    Console.WriteLine($"  {level}: {text}");
            // Warnings are printed but do not stop the chain; only an error message makes the
            // caller return 1.
            if (component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count == 0)
                return true;
            Console.WriteLine("  the components after it get nothing");
            return false;
        }

        static string Describe(IList<object> data)
        {
            // Only the first item is examined, and it decides the description for the whole list;
            // a null first item counts as nothing even if later items exist.
            if (data.Count == 0 || data[0] == null)
                return "nothing";
            if (data[0] is Line)
                return $"{data.Count} lines";
            if (!(data[0] is Mesh m))
                return data[0].GetType().Name;
            // The tets entry is read as an int[] with four vertex indices per tetrahedron, so an
            // array of 40 ints is reported as 10 tets; a mesh without the entry gets no tet count.
            var tets = m.UserDictionary.TryGetValue("tets", out var t) ? $", {((int[])t).Length / 4} tets" : "";
            return $"mesh of {m.Vertices.Count} vertices, {m.Faces.Count} faces{tets}";
        }

        /// <summary>The v and f lines of an OBJ file; faces of three or four vertices.</summary>
        static Mesh ReadObj(string path)
        {
            var mesh = new Mesh();
            // A null separator splits on any whitespace and empty entries are dropped, so a blank
            // line gives an empty array and matches neither branch.
            foreach (var fields in File.ReadLines(path).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
            {
                // Only vertex lines with exactly three coordinates are read; a v line with any
                // other field count is skipped.
                if (fields.Length == 4 && fields[0] == "v")
                    mesh.Vertices.Add(new Point3d(double.Parse(fields[1], CultureInfo.InvariantCulture), double.Parse(fields[2], CultureInfo.InvariantCulture), double.Parse(fields[3], CultureInfo.InvariantCulture)));
                else if (fields.Length > 0 && fields[0] == "f")
                {
                    // Of a face entry such as 7/2/5, only the part before the first slash is used,
                    // and OBJ's 1-based index 7 becomes vertex 6.
                    var v = fields.Skip(1).Select(f => int.Parse(f.Split('/')[0]) - 1).ToArray();
                    // Three indices make a triangle. Any other count is added as a quad from the
                    // first four, and fewer than three throws IndexOutOfRangeException.
                    if (v.Length == 3)
                        mesh.Faces.AddFace(v[0], v[1], v[2]);
                    else
                        mesh.Faces.AddFace(v[0], v[1], v[2], v[3]);
                }
            }
            return mesh;
        }
    }
}
