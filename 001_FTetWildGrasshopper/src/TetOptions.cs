/*
 * Validates tetrahedralization settings and packs them with the mesh into a TetOpt for the
 * MakeTetra component. It also builds a line preview made of three parts. The first two are the
 * mesh's bounding-box edges and those of the box inflated by epsilon. The third is a strip of
 * triangles at the target edge length, laid in the XZ plane at the box's minimum corner. Any value
 * outside its inclusive range stops the solve with an error and no outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using FTetWildWrap;
using System.Drawing;

namespace FTetWildGrasshopper
{
    //sets options for tetrahedralization
    public class TetOptions : GH_Component
    {

        public TetOptions()
          : base("TetraOptions",
              "OTetra",
              "Sets and previews a number of options for the tetrahedralization process",
              "Tetra", "Make")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "m", "Input a Rhino mesh." +
                " Join multiple meshes if you want them treated as one object", GH_ParamAccess.item);

            pManager.AddNumberParameter("Epsilon", "ε", "Maximum deviation of the work envelope" +
                " from the input geometry.",GH_ParamAccess.item,0.001);

            pManager.AddIntegerParameter("StopQuality", "q", "Stop quality for the tetrahedralize process.", GH_ParamAccess.item,50);

            pManager.AddNumberParameter("EdgeLength", "e", "Tetrahedron edge length as a measure of " +
                "the diagonal of input mesh's bounding box", GH_ParamAccess.item, 0.05);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("TetOptions", "tO", "The tetrahedral meshing options", GH_ParamAccess.item);
            pManager.AddLineParameter("TetEdgePreview","eP","A preview of the max tetrahedral edges",GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = new Mesh();
            double epsilon = 0.001;
            int qual = 50;
            double edgeLength = 0.05;

            if (!DA.GetData(0, ref mesh))
                return;

            if (!DA.GetData(1, ref epsilon))
                return;

            if (!DA.GetData(2, ref qual))
                return;

            if (!DA.GetData(3, ref edgeLength))
                return;

            // Bounds are inclusive, so 0.0001 and 0.1 are both accepted.
            if(epsilon < 0.0001 || epsilon > 0.1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Epsilon, ε shoud be between 0.0001 and 0.1");
                return;
            }
            if (edgeLength < 0.005 || edgeLength > 0.5)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "EdgeLength shoud be between 0.005 and 0.5");
                return;
            }
            if (qual <10 || qual> 2000)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "StopQuality shoud be between 10 and 2000");
                return;
            }
            
            // Get some axis aligned rectangles from the mesh
            //get bounding box
            BoundingBox bbox = mesh.GetBoundingBox(false);

            //get inflated bb of size epsilon
            var inflatedBB = new BoundingBox(bbox.Min, bbox.Max);
            // Inflate grows every side by epsilon in model units, so the second box shows the
            // envelope distance around the first.
            inflatedBB.Inflate(epsilon);
            //calculate with edge length as measure of diagonal
            var eLength = bbox.Diagonal.Length * edgeLength;
            //get mesh bb edges
            var meshEdges = bbox.GetEdges();
            var inflatedEdges = inflatedBB.GetEdges();
            // The height of an equilateral triangle of side eLength (sin 60°).
            var triangleHeight = eLength * 0.8660254;

            //calculate number of squares in x and z direction

            var numX = Math.Floor(bbox.Diagonal.X / (eLength / 2));
            var numZ = Math.Floor(bbox.Diagonal.Z / triangleHeight);
            //make a grid using the above
            Point3d[,] grid = new Point3d[(int)numX + 1, (int)numZ + 1];

            List<Line> triangleLines = new List<Line>();

            for (int z = 0; z <= numZ; z++)
            {
                for (int x = 0; x <= numX; x++)
                {
                    // Y offset is zero, so all points lie on the plane through bbox.Min, and every
                    // row uses the same X positions.
                    grid[x, z] = new Point3d(x * eLength / 2, 0, z * triangleHeight) + bbox.Min;
                }
            }

            // If the box is thinner than one step on X or Z, numX or numZ is 0 and no triangles
            // are added, only box edges.
            for (int z = 0; z < numZ; z++)
            {
                for (int x = 0; x < numX; x++)
                {
                    // Alternating the diagonal by x+z parity makes up and down triangles. Each
                    // diagonal spans e/2 across and 0.866e up, so its length is sqrt(0.25e² +
                    // 0.75e²) = e.
                    if ((x + z) % 2 == 0)
                    {
                        triangleLines.Add(new Line(grid[x, z], grid[x + 1, z]));
                        triangleLines.Add(new Line(grid[x, z + 1], grid[x + 1, z + 1]));
                        triangleLines.Add(new Line(grid[x, z], grid[x + 1, z + 1]));
                    }
                    else
                    {
                        triangleLines.Add(new Line(grid[x, z], grid[x + 1, z]));
                        triangleLines.Add(new Line(grid[x, z + 1], grid[x + 1, z + 1]));
                        triangleLines.Add(new Line(grid[x, z + 1], grid[x + 1, z]));
                    }
                }
            }



            // EdgeLength is passed as the relative fraction, not the absolute eLength used for the
            // preview.
            DA.SetData(0, new TetOpt() {Mesh = mesh,Epsilon = epsilon,StopQuality = qual,EdgeLength = edgeLength });
            // GetEdges gives 12 lines per box, so the list holds 12 box edges, then 12 inflated
            // edges, then the triangle lines.
            DA.SetDataList(1, meshEdges.Concat(inflatedEdges).Concat(triangleLines));

        }
    

        protected override Bitmap Icon => Properties.Resources.options;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override Guid ComponentGuid => new Guid("e23cd0ac-d08b-4d43-b696-6ab2f4aadfe3");

    }
}
