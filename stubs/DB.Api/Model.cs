// Stand-in for DesignBuilder's plug-in API, written from the plug-in's calls (003_DB/src);
// it holds what the caller (a test or the example) puts in it.
//
// The model tree: Site > Building > BuildingBlock > Zone > Surface > Opening, each level with
// attributes (AttributeHolder) and a plain list of its children that the caller fills.
// There is no geometry here: the thermal bridge lengths of a zone are whatever the caller puts
// into Zone.ThermalBridgingLengths, and Building.CreateThermalBridgingSurfaceEdgeList() keeps them
// (the real host computes them from the geometry).

namespace DB.Api
{
    public class Site : AttributeHolder
    {
        public List<Building> Buildings { get; } = new List<Building>();

        /// <summary>The site's data tables by name (e.g. "ActivityTemplates", "Materials"); filled by the caller.</summary>
        public Dictionary<string, Table> Tables { get; } = new Dictionary<string, Table>(StringComparer.Ordinal);

        /// <summary>The table with this name, or null when the caller put none there.</summary>
        public Table GetTable(string name)
        {
            return Tables.TryGetValue(name, out var table) ? table : null;
        }
    }

    public class Building : AttributeHolder
    {
        public List<BuildingBlock> BuildingBlocks { get; } = new List<BuildingBlock>();

        /// <summary>
        /// In the host this computes every zone's thermal bridge edge lengths from the geometry.
        /// The stand-in has no geometry: it keeps the lengths the caller put in each zone's
        /// <see cref="Zone.ThermalBridgingLengths"/>, and only gives a zone without any an all-zero set.
        /// </summary>
        public void CreateThermalBridgingSurfaceEdgeList()
        {
            foreach (var zone in BuildingBlocks.SelectMany(b => b.Zones))
            {
                zone.ThermalBridgingLengths ??= new ZoneBridgingLengths();
            }
        }
    }

    public class BuildingBlock : AttributeHolder
    {
        public List<Zone> Zones { get; } = new List<Zone>();
    }

    public class Zone : AttributeHolder
    {
        public List<Surface> Surfaces { get; } = new List<Surface>();

        /// <summary>The zone's name in the generated IDF (field 0 of its Zone object).</summary>
        public string IdfName { get; set; }

        public double FloorArea { get; set; }

        public ZoneBridgingLengths ThermalBridgingLengths { get; set; } = new ZoneBridgingLengths();
    }

    /// <summary>A zone's thermal bridge edge lengths (m), as the caller sets them.</summary>
    public class ZoneBridgingLengths
    {
        public double WallInternalFloorLength { get; set; }
        public double WallRoofLength { get; set; }
        public double WallExternalFloorLength { get; set; }
        public double WallWallLength { get; set; }
        public double WallJambLength { get; set; }
        public double WallLintelLength { get; set; }
        public double WallCillLength { get; set; }
        public double WallGroundFloorLength { get; set; }
    }

    public class Surface : AttributeHolder
    {
        public List<Opening> Openings { get; } = new List<Opening>();
    }

    public class Opening : AttributeHolder
    {
        /// <summary>Defaults to <see cref="OpeningType.NORMAL"/> (a window).</summary>
        public OpeningType Type { get; set; } = OpeningType.NORMAL;
    }

    public enum OpeningType
    {
        NORMAL,
        DOOR,
        VENT,
        HOLE
    }
}
