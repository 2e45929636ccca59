/*
 * Declares the enumerations of the Calrovia namespace: exclusion options, locations, services,
 * subtypes, kinds (production, consumption, constructive) and energy vectors. No member is given
 * an explicit value, so each one's underlying integer is its position from zero. For example,
 * PENINSULA is 3 and OPACO is 11.
 */
namespace Calrovia
{
    public enum Excluye
    {
        NONE,
        CTEEPBD_EXCLUYE_AUX_ACS,
        CTEEPBD_EXCLUYE_SCOP_ACS
    }
    public enum Localizacion
    {
        CANARIAS,
        CEUTAMELILLA,
        BALEARES,
        PENINSULA
    }
    public enum Servicio
    {
        ACS,
        CAL,
        REF,
        VEN,
        ILU,
        HU,
        DHU,
        BAC,
        NDEF
    }

    public enum Subtipo
    {
        INSITU,
        COGENERACION,
        EPB,
        NEPB
    }

    public enum Tipo
    {
        PRODUCCION,
        CONSUMO,
        CONSTRUCTIVO
    }

    public enum Vector
    {
        ELECTRICIDAD,
        GASOLEO,
        GLP,
        GASNATURAL,
        CARBON,
        BIOMASA,
        BIOMASADENSIFICADA,
        BIOCARBURANTE,
        MEDIOAMBIENTE,
        RED1,
        RED2,
        OPACO
    }
}
