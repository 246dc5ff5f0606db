/*
 * Turns either a TetOpt bundle or a plain Rhino mesh into a tetrahedral mesh through the fTetWrap
 * wrapper, but only on solves where ReCompute is true. SolveInstance reads the toggle and the
 * options input. If the input is a plain mesh it falls back to local default settings. It then
 * creates a wrapper handle, tetrahedralizes it, extracts the mesh and deletes the handle. The
 * result is kept in a field, so solves with ReCompute false output the last computed mesh again.
 */
using System;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using FTetWildWrap;
namespace FTetWildGrasshopper
{
    // makes a tet mesh from a mesh and optional meshing options
    public class FTetMesh : GH_Component
    {
        /// <summary>
        /// Persists across solves and stays null until the first solve with ReCompute true, so the
        /// output is empty before then.
        /// </summary>
        private Mesh tetMesh;

        public FTetMesh()
          : base("MakeTetra",
              "MTM",
              "Create a tetrahedral mesh from a rhino mesh",
              "Tetra", "Make")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("ReCompute", "r", "Set this to true to re/compute", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("TetOptions", "tO", "Input the tetOptions or a Rhino mesh to use default options.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("TetMesh", "T", "Produced tetrahedral mesh as a Rhino multi-manifold mesh. " +
                                                      "By default the volumetric data is invisible", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Inputs
            bool ReCompute = false;
            object options = new object();
            Mesh mesh = new Mesh();

            //Defaults
            double Epsilon = 0.001;
            // Used only when a bare mesh is supplied; TetOptions defaults its own stop quality to
            // 50, so the two paths differ unless the user sets it.
            int StopQuality = 100;
            double EdgeLength = 0.05;

            if (!DA.GetData(0, ref ReCompute))
                return;

            if (!DA.GetData(1, ref options))
                return;

            TetOpt userDataOptions;

            // A TetOpt coming from the TetOptions component takes priority; only if that cast
            // fails is the input tried as a mesh.
            if(GH_Convert.ToGoo(options).CastTo<TetOpt>(out userDataOptions))
            {
                mesh = userDataOptions.Mesh;
                Epsilon = userDataOptions.Epsilon;
                StopQuality = userDataOptions.StopQuality;
                EdgeLength = userDataOptions.EdgeLength;
            }
            else if(!GH_Convert.ToMesh(options,ref mesh, GH_Conversion.Both))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No usable data received by Options input." +
                    " Input either a Mesh or the Options (tO) output from the TetOptions (oTet) component");

                return;
            }

            if(ReCompute)
            {
                // Each call's handle feeds the next: the handle from MakeTetWithMesh goes to
                // Tetrahedralize, and the handle it returns is the one read and then deleted.
                var proc = fTetWrap.MakeTetWithMesh(mesh, Epsilon, StopQuality, EdgeLength);
                proc = fTetWrap.Tetrahedralize(proc);

                tetMesh = fTetWrap.GetTetMesh(proc);
                // Deleted only after GetTetMesh has produced the Rhino mesh, so the result is read
                // before the handle is released.
                fTetWrap.DelTet(proc);
                Message = "Created";
            }

            // Runs on every solve, not only after a recompute, so toggling ReCompute off keeps
            // showing the stored mesh.
            DA.SetData(0, tetMesh);
        }


        protected override Bitmap Icon => Properties.Resources.make_tetmesh_2;



       public override GH_Exposure Exposure => GH_Exposure.secondary;


        public override Guid ComponentGuid => new Guid("ec4c590a-4713-405f-acc9-7e06f88c9bd1");

    }
}
