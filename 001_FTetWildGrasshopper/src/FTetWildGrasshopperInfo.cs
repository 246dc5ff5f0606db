/*
 * Supplies Grasshopper with the plug-in's display name, icon, description, author fields and
 * identifying GUID, which groups the Tetra components as one assembly.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace FTetWildGrasshopper
{
    public class FTetWildGrasshopperInfo : GH_AssemblyInfo
    {
        public override string Name => "Tetra";

        public override Bitmap Icon => Properties.Resources.main_logo_216;

        public override string Description => "A plug-inthat brings tetrahedralization and remeshing" +
            " to Grasshopper using the FTetWild library";

        /// <summary>
        /// Grasshopper identifies the assembly by this value, so it must stay the same across
        /// builds.
        /// </summary>
        public override Guid Id => new Guid("372c8336-9f8f-42ca-89dc-6f034f845395");

        public override string AuthorName => "Jane Roe";

        public override string AuthorContact => "jane.roe@mail.example";
    }
}
