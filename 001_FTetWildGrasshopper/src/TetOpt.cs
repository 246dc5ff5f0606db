/*
 * Data bag carrying a mesh and its three meshing settings from TetOptions to MakeTetra.
 */
using Rhino.Geometry;

namespace FTetWildGrasshopper
{
    //holds the options for tetrahedralization
    internal class TetOpt
    {
        public Mesh Mesh { get; set; }

        public double Epsilon { get; set; }

        public int StopQuality { get; set; }

        public double EdgeLength { get; set; }
    }
}
