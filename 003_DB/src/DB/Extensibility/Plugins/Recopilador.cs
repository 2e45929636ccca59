using System;

using System.Collections.Generic;

using System.Linq;

using EpNet;

using DB.Api;



namespace DB.Extensibility.Plugins

{

   class Recopilador

   {



        public static string GetTagValue(string objectTag, string tagName)

        {

            // Tags are "key=value" pairs joined by ';'. A pair holding a second '=' splits into
            // three parts and is skipped.
            foreach (var tag in objectTag.Split(';'))

            {

                var keyValuePair = tag.Split('=');



                //If the tags format is tag=tag_value we will have an array of size 2

                if (keyValuePair.Length == 2 && keyValuePair[0] == tagName)

                    return keyValuePair[1];

            }

            // Returned for a missing key. It reaches ToNumber calls and, for "Est", the IDF
            // unchanged.
            return "UNKNOWN";

        }



        private IdfObject GetByName(IEnumerable<IdfObject> idf, string name)

        {

            // Matches on the first field, the object name, ignoring case. Returns null when
            // nothing matches.
            return idf.FirstOrDefault(x => string.Equals(x[0].Value, name, StringComparison.OrdinalIgnoreCase));

        }



        private void RecopilarZonas(IdfReader Idf, Building ActiveBuilding, DB.Api.Environment environment)

        {

            //Get All Zones from the active building

            var zonas =

                from bloque in ActiveBuilding.BuildingBlocks

                from zona in bloque.Zones

                select zona;



            var idfZonas = Idf["Zone"];



            // A module can't access a database and its dependencies, but, fortunately, this is a plugin.

            // ActiveDBApi can access the database and also gives us access to the current SyraTix

            // database schema using environment.Site.GetTable("table_name")".

            Table activitiesTable = environment.Site.GetTable("ActivityTemplates");



            // We need to work with each zone to find out which IDF object corresponds to

            // and get the zone geometrical data from IDF.

            foreach (Zone Zona in zonas)

            {

                // Null for zones outside the running scenario. Such zones are skipped entirely.
                var IdfZona = GetByName(idfZonas, Zona.IdfName);



                if (IdfZona != null) //This can be null for the zones that are not included in the running scenario

                {

                    //Thermal Bridging

                    var PuenteZona = Zona.ThermalBridgingLengths;



                    var objectTag = Zona.GetAttribute("ObjectTag");

                    var psiRMLong = GetTagValue(objectTag, "PsiRMLong");

                    // A value starting with "S" (any case, leading blanks ignored) selects the
                    // stored MC lengths instead of the live ones.
                    bool usarLongitudesMC = psiRMLong.Trim().StartsWith("S", StringComparison.OrdinalIgnoreCase);

                    // EsqEnt is a percentage. For example, 25 gives 0.25, so a wall-wall length of
                    // 40 splits into 30 and 10.
                    double esqEnt = GetTagValue(objectTag, "EsqEnt").ToNumber() / 100;

                    double nPilar = GetTagValue(objectTag, "NPilar").ToNumber();

                    double psiPilar = GetTagValue(objectTag, "PsiPilar").ToNumber();



                    // Floor area (Zone field 9) times multiplier (field 6). It divides the volume for
                    // the pillar height and scales lighting.
                    double superficie = IdfZona[9].Number * IdfZona[6].Number;

                    // The zero guard stops a division by zero. Zones with a zero product get no
                    // pillar length.
                    double longitudPilares = (superficie > 0 ? IdfZona[8].Number * (IdfZona[6].Number) / superficie : 0) * nPilar;



                    // The order must match psiMapping and longitudesMC item by item. Wall-wall
                    // appears twice, as the (1-esqEnt) and esqEnt parts, and both parts share one
                    // psi value.
                    List<double> lengthsToWrite = new List<double>()

                    {

                        PuenteZona.WallInternalFloorLength,

                        PuenteZona.WallRoofLength,

                        PuenteZona.WallExternalFloorLength,

                        PuenteZona.WallWallLength * (1-esqEnt),

                        PuenteZona.WallWallLength *esqEnt,

                        PuenteZona.WallJambLength,

                        PuenteZona.WallLintelLength,

                        PuenteZona.WallCillLength,

                        longitudPilares,

                        PuenteZona.WallGroundFloorLength

                    };



                    List<double> psiMapping = new List<double>()

                    {

                        Zona.GetAttribute("L5JunctWallFlr").ToNumber(),

                        Zona.GetAttribute("L5JunctRoofWall").ToNumber(),

                        Zona.GetAttribute("L5JunctWallExtFlr").ToNumber(),

                        Zona.GetAttribute("L5JunctWallWall").ToNumber(),

                        Zona.GetAttribute("L5JunctWallWall").ToNumber(),

                        Zona.GetAttribute("L5JunctJamb").ToNumber(),

                        Zona.GetAttribute("L5JunctLintel").ToNumber(),

                        Zona.GetAttribute("L5JunctSill").ToNumber(),

                        psiPilar,

                        Zona.GetAttribute("L5JunctWallGrnd").ToNumber(),

                    };



                    // In this list the pillar slot holds psiPilar rather than a length, unlike
                    // lengthsToWrite, which uses longitudPilares.
                    List<double> longitudesMC = new List<double>()

                    {

                        Zona.GetAttribute("L5JunctWallFlrMC").ToNumber(),

                        Zona.GetAttribute("L5JunctRoofWallMC").ToNumber(),

                        Zona.GetAttribute("L5JunctWallExtFlrMC").ToNumber(),

                        Zona.GetAttribute("L5JunctWallWallMC").ToNumber() * (1-esqEnt),

                        Zona.GetAttribute("L5JunctWallWallMC").ToNumber()*esqEnt,

                        Zona.GetAttribute("L5JunctJambMC").ToNumber(),

                        Zona.GetAttribute("L5JunctLintelMC").ToNumber(),

                        Zona.GetAttribute("L5JunctSillMC").ToNumber(),

                        psiPilar,

                        Zona.GetAttribute("L5JunctWallGrndMC").ToNumber(),

                    };



                    // Both lists hold ten comma-separated values in the same positions as
                    // PsiPuentes.
                    string puente = string.Join(",", usarLongitudesMC ? longitudesMC.Select(l => l.ToText()) : lengthsToWrite.Select(l => l.ToText()));

                    string psipuente = string.Join(",", psiMapping.Select(p => p.ToText()));



                    IdfZona.WriteData("LongitudPuentes", puente);

                    IdfZona.WriteData("PsiPuentes", psipuente);



                    IdfZona.WriteData("Est", GetTagValue(objectTag, "Est"));





                    // Get lighting level from zone attributes

                    double iluminancia = Zona.GetAttribute("TargetIlluminance1").ToNumber();



                    //Calculus lighting intensity

                    double vEEI = GetTagValue(objectTag, "VEEI").ToNumber();
                    // VEEI times the floor area times illuminance, divided by 100. For example,
                    // 3 × 50 × 400 / 100 gives 600.
                    IdfZona.WriteData("RLight", ((vEEI * superficie * iluminancia) / 100).ToText());
                    IdfZona.WriteData("VEEI", vEEI.ToText());
                    IdfZona.WriteData("Iluminancia", iluminancia.ToText());
                   


                    // Depending on the occupancy method, this is the calcule.

                    // NONE -> With the nominal occupancy as default

                    if (ActiveBuilding.GetAttribute("OccupancyMethod").StartsWith("1"))

                    {

                       // The OccupancyMethod value is matched by its leading digit only. "1" and
                       // "2" select a specific attribute, and anything else falls through to the
                       // number-of-people attribute.
                       IdfZona.WriteData("Ocupada", Zona.GetAttribute("OccupancyValueIsOccupied"));

                    }

                    // PEOPLE AREA

                    else if (ActiveBuilding.GetAttribute("OccupancyMethod").StartsWith("2")) {

                        IdfZona.WriteData("Ocupada", Zona.GetAttribute("OccupancyFloorAreaPerPersonIsOccupied"));

                    }

                    else {
                        IdfZona.WriteData("Ocupada", Zona.GetAttribute("OccupancyNumberOfPeopleIsOccupied"));

                    }



                    // using the table we have obtain before, we get the record for the ActivityTemplate handle everything.

                    int activityTemplateHandle = Zona.GetAttributeAsInt("ActivityTemplateId");

                    // ActivityTemplateId is a handle into the ActivityTemplates table that was
                    // fetched once before the loop.
                    string activityTemplateName = activitiesTable.Records.GetRecordFromHandle(activityTemplateHandle)["Name"];

                    IdfZona.WriteData("PerfilDeUso", activityTemplateName);



                }

            }



        }



        private void RecopilarVentanas(IdfReader Idf, Building ActiveBuilding)

        {

            //Get all openings from the active building

            var ventanas =

                from bloque in ActiveBuilding.BuildingBlocks

                from zona in bloque.Zones

                from pared in zona.Surfaces

                from ventana in pared.Openings

                select ventana;



            var idfVentanas = Idf["FenestrationSurface:Detailed"];

            // Only openings of type NORMAL are considered. An empty SSEPObjectNameInOP means the
            // opening has no IDF object, so it is skipped.
            var ventanasNormales = ventanas.Where(o => o.Type == OpeningType.NORMAL);



            foreach (var ventana in ventanasNormales)

            {

                var nombresIdf = ventana.GetAttribute("SSEPObjectNameInOP");

                if (nombresIdf == "")

                {

                    continue;

                }



                // One opening can map to several comma-separated IDF fenestration objects. Each of
                // them gets the same ClaseVent from the opening's tag. Names not in the IDF, as for
                // zones outside the running scenario, are skipped.
                string[] listaNombresIdf = nombresIdf.Split(',');

                foreach (string nombreIdf in listaNombresIdf)

                {

                    var idfVentana = GetByName(idfVentanas, nombreIdf.Trim());

                    idfVentana?.WriteData("ClaseVent", GetTagValue(ventana.GetAttribute("ObjectTag"), "ClaseVent"));

                }

            }

        }



        private void RecopilarEdificio(IdfReader Idf, Building ActiveBuilding)

        {

            //Config BD

            Idf.WriteData("RefMat", GetTagValue(ActiveBuilding.GetAttribute("ObjectTag"), "RefMat"), false);

            // Written with false as the third argument at building level, unlike the per-object
            // WriteData calls elsewhere.
            Idf.WriteData("SistemaDimensional", ActiveBuilding.GetAttribute("ZoneSurfaceAreaCalculationMethod"), false);

        }



        private void RecopilarMateriales(IdfReader Idf, Building ActiveBuilding, DB.Api.Environment environment)

        {



            Table materialsTable = environment.Site.GetTable("Materials");



            var idfMaterial = Idf["Material"];



            foreach (IdfObject IdfMat in idfMaterial)

            {

                //The IDF Object Material contains a string as name suche as XPS:Règlementation Thermique_R:2.00

                // A partir de la tabla y del identificador ya tenemos el registro.

                // We will use only the basic, in this case XPS

                var idfMatName = IdfMat[0].Value.Split('_')[0];

                // Lookup uses the text before the first '_' in the IDF name, so every IDF variant
                // of a base material shares one record.
                Record record = materialsTable.Records[idfMatName];

                // In some situations we can have an user library for materials and we won't find the name.

                if (record != null) {
                    //Write into the IDF the vapour permeability

                    IdfMat.WriteData("FRVapor", record["VapourFactor"]);
                }

            }

        }



        private void RecopilarACS(IdfReader Idf, Building ActiveBuilding)

        {

            // Hot water demand is only written when the setpoint method starts with "1"; otherwise
            // the ACS fields are left untouched.
            if (ActiveBuilding.GetAttribute("DetailedHVACSetpointDefinitionMethod").StartsWith("1"))

            {

                foreach (IdfObject IdfEquipo in Idf["WaterUse:Equipment"])

                {

                    // The water use equipment is named after its zone

                    string zoneName = IdfEquipo[0].Value.Replace(" Water Outlet", "");



                    // Equipment with no matching zone after " Water Outlet" is removed from the
                    // name gets no ACS value.
                    var zonaEquipo =

                        (from bloque in ActiveBuilding.BuildingBlocks

                         from zona in bloque.Zones

                         select zona).FirstOrDefault(z => z.IdfName.EqualsIgnoreCase(zoneName));



                    if (zonaEquipo != null)

                    {

                        // Daily hot water demand per floor area, converted from J to kWh

                        double acs = zonaEquipo.GetAttribute("DHWValue").ToNumber() * zonaEquipo.FloorArea / 3600000;

                        IdfEquipo.WriteData("ACS", acs.ToText());

                    }

                }

            }

        }



        /// <summary>
        /// Order matters where data overlaps. RecopilarZonas reads the MC attributes, so
        /// GestorPuentes must have populated them first for the "S" option to take effect.
        /// </summary>
        public void Recopilar(IdfReader Idf, Building ActiveBuilding, DB.Api.Environment environment)

        {

            RecopilarZonas(Idf, ActiveBuilding, environment);

            RecopilarMateriales(Idf, ActiveBuilding, environment);

            RecopilarVentanas(Idf, ActiveBuilding);

            RecopilarEdificio(Idf, ActiveBuilding);

            RecopilarACS(Idf, ActiveBuilding);

        }

    }

}
