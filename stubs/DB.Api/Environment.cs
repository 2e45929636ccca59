// Stand-in for DesignBuilder's plug-in API, written from the plug-in's calls (003_DB/src);
// it holds what the caller (a test or the example) puts in it.
//
// What the host hands the plug-in: the model (Site), the current selection and the path of the
// IDF about to be simulated.

namespace DB.Api
{
    public class Environment
    {
        public Site Site { get; set; } = new Site();

        /// <summary>The selected object in the model tree, as indices into the child lists.</summary>
        public CurrentIndices CurrentIndices { get; } = new CurrentIndices();

        /// <summary>Path of the EnergyPlus input IDF the host is about to simulate.</summary>
        public string EnergyPlusInputIdfPath { get; set; }
    }

    /// <summary>Indices of the selected building, block, zone, surface and opening; -1 = nothing selected at that level (the default).</summary>
    public class CurrentIndices
    {
        public int BuildingIndex { get; set; } = -1;
        public int BuildingBlockIndex { get; set; } = -1;
        public int ZoneIndex { get; set; } = -1;
        public int SurfaceIndex { get; set; } = -1;
        public int OpeningIndex { get; set; } = -1;
    }
}
