/*
 * Writes the tetrahedral data of one or more meshes to a .msh or .inp file through TetMeshIO. The
 * format is picked from the component's right-click menu and held in saveType. That field drives
 * both the menu check marks and the file extension. SolveInstance keeps only the meshes carrying a
 * "tets" user-dictionary entry and reports an error or warning about the rest. It writes the file
 * only when Export is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using FTetWildWrap;
using System.IO;
using System.Windows.Forms;

namespace FTetWildGrasshopper
{
    //exports tetMesh data from mesh
    public class SaveTets : GH_Component
    {
        /// <summary>
        /// Starts as msh and changes only through the two menu handlers; the new type is used at
        /// the next solve.
        /// </summary>
        private FileType saveType = FileType.msh;
        public SaveTets()
          : base("ExportTetra",
              "ETetra",
              "Exports the tetrahedral data from the mesh to a file." +
              " Only the tetrahedrals are exported. Tet data is exported in .msh format.",
              "Tetra", "Utils")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Export", "e", "Set to true to execute the export", GH_ParamAccess.item, false);
            pManager.AddTextParameter("Export path", "pth", "Path to save the file", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Export name", "n", "Name of the file. Do not include extension", GH_ParamAccess.item, "tetMsh");
            pManager.AddMeshParameter("TetMesh", "T", "Input a mesh with tetrahedral data", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // The last argument checks the entry that matches the current saveType, so only one of
            // the two items appears checked.
            Menu_AppendItem(menu, ".msh Open Source", Msh_Clicked,true,saveType == FileType.msh);
            Menu_AppendItem(menu,".inp Abaqus", Inp_Clicked,true, saveType == FileType.inp);

        }

        private void Msh_Clicked(object sender, EventArgs e)
        {
            // Recorded before the assignment so that undo restores the previous file type.
            RecordUndoEvent("FileType changed");
            saveType = FileType.msh;
        }
        private void Inp_Clicked(object sender,EventArgs e)
        {
            RecordUndoEvent("FileTypeChanged");
            saveType = FileType.inp;
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Inputs
            bool export = false;
            string path = "";
            string fileName = "";
            List<Mesh> meshes = new List<Mesh>();

            //GetInput
            if (!DA.GetData(0, ref export))
                return;

            if (!DA.GetData(1, ref path))
                return;

            if (!DA.GetData(2, ref fileName))
                return;

            if (!DA.GetDataList(3, meshes))
                return;
            
            List<Mesh> tetMeshes = new List<Mesh>();
            
            // A mesh qualifies only by having a "tets" key; the stored value itself is not
            // inspected here.
            foreach(Mesh m in meshes)
            {
                object o;
                if (m.UserDictionary.TryGetValue("tets", out o))
                    tetMeshes.Add(m);
            }

            if(tetMeshes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "None of the selected mesh have tetrahedral data!");
                return;
            }
            else if(tetMeshes.Count < meshes.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some of the selected mesh do not have tetrahedral data! They will be ignored.");
            }

            // Filtering and messages run even when Export is false, so missing tet data shows up
            // before anything is written.
            if (export)
            {
                
                // ChangeExtension replaces any extension typed in the name: path "out" with name
                // "part.txt" and type inp becomes "out\part.inp".
                var io = new TetMeshIO(Path.ChangeExtension(Path.Combine(path, fileName), saveType == FileType.msh ? ".msh" : ".inp"))
                {
                    Meshes = tetMeshes,
                    Type = saveType
                };
                io.Write();
                Message = "Mesh exported.";
            }
        }
        protected override Bitmap Icon => Properties.Resources.export_2;

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override Guid ComponentGuid => new Guid("FAB055E6-E850-401A-AD5C-8102D789F79C");

    }
}
