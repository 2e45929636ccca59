/*
 * Holds surface records read from an EioReader and combines them. LoadDividerSurfaces fills
 * Records from one table, and AverageOf reads Records, so loading or setting Records must come
 * first.
 */
using System;
using System.Collections.Generic;

class SurfaceCatalog {

    EpNet.Results.EioReader _buildingPropertiesFromIDF;
    private EpNet.Results.EioReader buildingPropertiesFromIDF {
        get { return _buildingPropertiesFromIDF; }
        set { _buildingPropertiesFromIDF = value; }
    }

    public SurfaceCatalog(EpNet.Results.EioReader eioReader) {
        this.buildingPropertiesFromIDF = eioReader;
    }


    public void LoadDividerSurfaces() {
        // Each row's first column is both the key and the Id; a repeated id makes Add throw.
        // UFactor, Construction, Value and Orientation stay at their defaults here.
        var table = buildingPropertiesFromIDF.GetTable("HeatTransfer/Shading/Frame/Divider_Surface", "HeatTransfer_Surface");
        Dictionary<string, SurfaceRecord> result = new Dictionary<string, SurfaceRecord>();
        for (int i = 0; i < table.Rows.Count; i++) {
            result.Add(table.GetText(i, 0), 
                new SurfaceRecord() {
                    Id = table.GetText(i, 0),
                    SolarGainCoefficient = table.Get(i, 6),
                    Perimeter = table.Get(i, 9),
                    Area = table.Get(i, 8),
                    Width = table.Get(i, 11),
                    Height = table.Get(i, 12)
                });
        }
        // Records is replaced outright, dropping any earlier entries.
        Records = result;
    }

    /// <summary>
    /// A value type: reading values[s] yields a copy, so AverageOf never changes stored records.
    /// </summary>
    public struct SurfaceRecord {
        string _Id;
        string _Construction;
        double _UFactor;
        double _SolarGainCoefficient;
        double _Value;
        double _Perimeter;
        double _Area;
        double _Width;
        double _Height;
        string _Orientation;

        public string Id {
            get { return _Id; }
            set { _Id = value; }
        }

        public string Construction {
            get { return _Construction; }
            set { _Construction = value; }
        }

        public double UFactor {
            get { return _UFactor; }
            set { _UFactor = value; }
        }

        public double SolarGainCoefficient {
            get { return _SolarGainCoefficient; }
            set { _SolarGainCoefficient = value; }
        }

        public double Value {
            get { return _Value; }
            set { _Value = value; }
        }

        public double Perimeter {
            get { return _Perimeter; }
            set { _Perimeter = value; }
        }

        public double Area {
            get { return _Area; }
            set { _Area = value; }
        }

        public double Width {
            get { return _Width; }
            set { _Width = value; }
        }

        public double Height {
            get { return _Height; }
            set { _Height = value; }
        }

        public string Orientation {
            get { return _Orientation; }
            set { _Orientation = value; }
        }
    }


    /// <summary>
    /// Sums perimeter and area and returns UFactor and SolarGainCoefficient as area-weighted means;
    /// e.g. areas 2 and 6 with UFactor 1.0 and 2.0 give (2 + 12) / 8 = 1.75.
    /// </summary>
    public SurfaceRecord AverageOf(params string[] surfaces) {
        SurfaceRecord result = new SurfaceRecord();
        var values = Records;

        foreach (var item in surfaces) {
            // Lookups use the upper-cased name, so only keys stored in upper case are found; an
            // unknown name throws KeyNotFoundException, and a repeated name is counted again.
            string s = item.ToUpper();
            result.Perimeter = result.Perimeter + values[s].Perimeter;
            double weight = values[s].Area;

            result.Area += weight;

            result.UFactor = result.UFactor + weight * values[s].UFactor;
            result.SolarGainCoefficient = result.SolarGainCoefficient + weight * values[s].SolarGainCoefficient;
        }
        // With no names or a total area of zero, both divisions are 0/0 and yield NaN.
        result.UFactor /= result.Area;
        result.SolarGainCoefficient /= result.Area;
        return result;
    }

    public Dictionary<string, SurfaceRecord> Records { get; set; }
}
