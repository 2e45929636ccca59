using System.Collections.Generic;
using System.Linq;
using EpNet;
using EpNet.Helpers;

namespace EpNet.Helpers
{
    /// <summary>
    /// Represents a set of ordered EnergyPlus building surface objects,
    /// in which name collisions are overridden, in the sense that newer
    /// objects overwrite older objects with the same name.
    /// </summary>
    /// <remarks>
    /// This class is applied in situations in which IDF files allocate
    /// several files with the same name. Sample usage:
    /// <example>
    /// IdfReader idf = new IdfReader(@"./Test/2ZoneIndirectEvap.idf");
    ///
    /// ConstructionDictionaries resistanceDictionaries;
    /// resistanceDictionaries = new ConstructionDictionaries(idf);
    ///
    /// Dictionary&lt;string, double&gt; constructionResistance =
    ///                            resistanceDictionaries.ConstructionResistance;
    /// </example>
    /// </remarks>
    public class ConstructionDictionaries
    {
        /// <summary>
        /// Source of the Material and Construction object lists read by name; the object index
        /// layouts below depend on these object types.
        /// </summary>
        private readonly IdfReader idfReader;

        /// <summary>
        /// Map of material thermal resistances.
        /// </summary>
        /// <remarks>
        /// A material's thermal resistance is the ratio of its thickness
        /// to its thermal conductivity. The property maps material names
        /// to the corresponding thermal resistances.
        /// </remarks>
        public Dictionary<string, double> MaterialResistance;

        /// <summary>
        /// Map of construction thermal resistances.
        /// </summary>
        /// <remarks>
        /// A construction's thermal resistance is the sum of
        /// resistances in its material layers. The property maps
        /// construction names to the corresponding thermal resistances.
        /// </remarks>
        public Dictionary<string, double> ConstructionResistance;

        /// <summary>
        /// Map of construction insulation thermal resistances.
        /// </summary>
        /// <remarks>
        /// A construction's insulation resistance is the largest
        /// resistance among its material layers. The property maps
        /// construction names to the corresponding thermal resistances.
        /// </remarks>
        public Dictionary<string, double> ConstructionInsulationResistance;

        internal ConstructionDictionaries(IdfReader idf)
        {
            this.idfReader = idf;

            // Order matters: construction resistances are looked up in MaterialResistance, so
            // materials must be read first.
            this.MaterialResistance_Get();
            this.ConstructionResistance_Get();
        }

        private void MaterialResistance_Get()
        {
            var materialObjectList = this.idfReader["Material"];

            var noMassMaterialObjectList = this.idfReader["Material:NoMass"];

            var transparentMaterialObjectList = this.idfReader["Material:InfraredTransparent"];

            var materialResistanceMap = new Dictionary<string, double>();

            foreach (var materialObject in materialObjectList)
            {
                // Field 2 is thickness and field 3 is conductivity, giving R = thickness /
                // conductivity; 0.1 / 0.5 gives 0.2.
                materialResistanceMap[materialObject.Name] = materialObject[2].Number
                                                           / materialObject[3].Number;
            }

            // Later lists overwrite earlier entries with the same name, so NoMass and then
            // InfraredTransparent take precedence over Material.
            foreach (var materialObject in noMassMaterialObjectList)
            {
                materialResistanceMap[materialObject.Name] = materialObject[2].Number;
            }

            foreach (var materialObject in transparentMaterialObjectList)
            {
                materialResistanceMap[materialObject.Name] = 0.0;
            }

            this.MaterialResistance = materialResistanceMap;
        }

        private void ConstructionResistance_Get()
        {
            var resistanceMap = new Dictionary<string, double>();
            var insulationResistanceMap = new Dictionary<string, double>();
            var materialResistanceMap = this.MaterialResistance;

            var constructionObjectList = this.idfReader["Construction"];

            var internalSourceConstructionObjectList
                = this.idfReader["Construction:InternalSource"];

            var groundFConstructionObjectList
                = this.idfReader["Construction:FfactorGroundFloor"];

            foreach (var constructionObject in constructionObjectList)
            {
                var resistanceList = new List<double>();

                // Field 0 is the name. Layer names with no material resistance are skipped, so
                // those layers add nothing.
                for (int i = 1; i < constructionObject.Count; i++)
                {
                    double resistance;

                    if (materialResistanceMap.TryGetValue(constructionObject[i].Value,
                                                           out resistance)
                        ) resistanceList.Add(resistance);
                }

                // Constructions with no known layer are left out of both maps entirely.
                if (resistanceList.Count != 0)
                {
                    resistanceMap[constructionObject.Name] = resistanceList.Sum();
                    insulationResistanceMap[constructionObject.Name] = resistanceList.Max();
                }
            }

            foreach (var constructionObject in internalSourceConstructionObjectList)
            {
                var resistanceList = new List<double>();

                // Layers start at field 6. Here an unknown layer name throws KeyNotFoundException
                // instead of being skipped.
                for (int i = 6; i < constructionObject.Count; i++)
                {
                    resistanceList.Add(materialResistanceMap[constructionObject[i].Value]);
                }

                resistanceMap[constructionObject.Name] = resistanceList.Sum();
                insulationResistanceMap[constructionObject.Name] = resistanceList.Max();
            }

            foreach (var constructionObject in groundFConstructionObjectList)
            {
                double resistance;
                double fFactor = constructionObject[1].Number;
                double area = constructionObject[2].Number;
                double perimeter = constructionObject[3].Number;
                if (perimeter == 0)
                {
                    // A zero value in field 3 would divide by zero, so a fixed resistance of 177
                    // is used instead.
                    resistance = 177;
                }
                else
                {
                    // R = field 2 / (field 1 * field 3); for example, 100 / (0.5 * 40) = 5. The
                    // same value is stored as the insulation resistance.
                    resistance = area / (fFactor * perimeter);
                }

                resistanceMap[constructionObject.Name] = resistance;
                insulationResistanceMap[constructionObject.Name] = resistance;

            }
            this.ConstructionResistance = resistanceMap;
            this.ConstructionInsulationResistance = insulationResistanceMap;
        }
    }
}
