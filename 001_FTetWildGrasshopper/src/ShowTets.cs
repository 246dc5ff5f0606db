/*
 * Switches the interior tetrahedral faces of a mesh on or off by delegating to fTetWrap.ShowTets
 * or HideTets. The mesh must carry the same "tets" user-dictionary key that the other components
 * rely on. If that key is missing, the component raises an error and sets no output. If the
 * wrapper returns null, the input mesh is passed through unchanged.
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
    //show hide tets from mesh
    public class ShowTets : GH_Component
    {
        public ShowTets()
          : base("ShowTetras",
              "STetra",
              "Shows the mesh faces belonging to the stored tetrahedrals. The geometry is bake-able",
              "Tetra", "Utils")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("TetMesh", "T", "Input a tet mesh with no visible volumetric elements", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Show", "V", "Include the interior faces if true. Hide them if false ", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("TetMesh", "T", "Tetrahedral mesh with visible volumetric elements.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Inputs
            Mesh mesh = new Mesh();
            bool show = true;
            
            //Set input
            if (!DA.GetData(0, ref mesh))
                return;

            // The result is ignored because Show has a default of true, which stays in place if
            // the input cannot be read.
            DA.GetData(1, ref show);

            //raise exceptions
            object o;
            // Only the presence of the key is tested; its value is left to the wrapper.
            if (!mesh.UserDictionary.TryGetValue("tets", out o))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No tet data in the mesh. Please input a mesh with tetrahedral data.");
                return;
            }

            var outputMesh = new Mesh();

            // The ?? fallback means a null from the wrapper outputs the input mesh unchanged
            // rather than nothing.
            if (show)
                outputMesh = fTetWrap.ShowTets(mesh) ?? mesh;
            else
                outputMesh = fTetWrap.HideTets(mesh) ?? mesh;

            // Set Output
            DA.SetData(0, outputMesh);

        }

        protected override Bitmap Icon => Properties.Resources.hide_show;

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("89dd81f2-3b84-46be-b4f7-c0f16ef6f24b");

    }
}
