using WelvaRo.Core.Models.Features.Helpers;
using WelvaRo.Core.Models.Features.Processing.Referencia.Helpers;
using WelvaRo.Core.Models.Features.Processing.Referencia.Helpers.Qsol;
using WelvaRo.Core.Models.Features.Puentes;
using WelvaRo.Core.Reporting.Modelo.Helpers;
using Informes.Modelo;
using OBRAVAN;
using OBRAVAN.Features;
using EpNet;

// ReSharper disable RedundantSuppressNullableWarningExpression

namespace WelvaRo.Core.Models.Features.Processing;

/// <summary>
/// Holds the models built from the project IDF: the building itself, the reference, the
/// ideal-system demand model and the solar gains model. Static state, so each Generar call replaces
/// the previous ones.
/// </summary>
public static class EdificioFactory
{
    private static ModeloEdificio _objeto = null!;
    private static ModeloEdificio _referencia = null!;
    private static IdfReader _demanda = null!;
    private static IdfReader _qsol = null!;
    public static bool ErrorNoAcondicionadas;

    public static IdfReader Objeto => _objeto.Idf;           // Edificio objeto
    public static IdfReader Referencia => _referencia.Idf;       // referencia HE1
    public static IdfReader Demanda => _demanda;       // objeto con sistemas ideales HVAC demanda
    public static IdfReader Qsol => _qsol;            // objeto con todo ideal para obtener Qsolar
    public static ModeloEdificio ObjetoModel => _objeto;    // ModeloEdificio used to generate references
    public static bool IsInitialized { get; set; }

    public static bool Generar(bool soloObjeto = false)
    {
        // Reset first so a previous run's error flag does not leak into this one.
        ErrorNoAcondicionadas = false;
        var glob = OBRAVAN.Global.Instance;

        // Work on a clone so the project IDF stays untouched; Qsol is later built from the project
        // IDF again.
        var idfOrigen = glob.ProjectIdf.Clone();

        if (glob.EsTerciario)
        {
            GetTerciario(idfOrigen, soloObjeto);
        }
        else
        {
            GetResidencial(idfOrigen, soloObjeto);
        }

        // Set even when no conditioned zone exists and the other models were left unbuilt.
        IsInitialized = true; // OBRAVAN no puede realizar informes sin conocer un comienzo válido de edificio y referencias
        return ErrorNoAcondicionadas;
    }

    private static void GetTerciario(IdfReader idf, bool soloObjeto)
    {
        _objeto = new ModeloEdificio(idf, true);

        // Without conditioned zones the rest is skipped and _referencia, _demanda and _qsol keep
        // earlier values or null.
        if (_objeto.Zonas.Acondicionadas.Count == 0)
        {
            ErrorNoAcondicionadas = true;
            return;
        }

        // preprocesos
        ProcedimientoComun.ComunTodosEdificios(_objeto);
        ProcedimientoComun.MobiliarioNoResidencial(_objeto);

        // Genera el modelo de referencia ya pretratado.
        if (!soloObjeto)
        {
            // Built before the building's own infiltration, thermal bridges and envelope changes,
            // so the reference is cloned from the preprocessed but not yet modified IDF.
            GenerateReferencia(idf);
        }

        // Protegido comparación de infiltración edificio con el umbral en infiltracionesHE0. En caso de que no supere el umbral, 
        // se introducen datos fijos de infiltración del edificio
        VentilacionInfiltracionProvider.AgregarInfiltracionesTerciario(_objeto);

        // Elimina ventilación o infiltración de zonas no habitables, solo aplica a terciarios
        ProcedimientoComun.VentilacionNoHabitables(_objeto);

        // Elimina cargas de las zonas no habitables de las tablas que contienen lo introducido en DB
        ProcedimientoComun.EliminaCargasNoHabitables(idf);

        // Comenzamos obrar sobre el edificio objetivo
        // Añade los PTs pertinentes a edificio objetivo
        PuentesTermicosManager.InsertPuentes(_objeto);

        var envolvente = new EnvolventeProcessor(_objeto);
        envolvente.GenerarMurosTerreno();
        envolvente.GenerarSolerasObjeto();

        if (!soloObjeto)
        {
            // Demand is cloned after envelope changes and before supplementary equipment, so it
            // carries the final envelope but not those systems.
            GenerateDemandayQsol(_objeto);
        }

        EquiposSuplementarios.Agregar(_objeto);

        // Agregar resultados de equipos suplementarios

        EquiposSuplementarios.AgregarResultados(_objeto);

        // Al estar creado con idf.Clone(), la propiedad es inmutable, por tanto no hay problema con hacer varios cambios sobre ella

        idf.WriteData("Tipo", "Terciario");
    }

    private static void GenerateReferencia(IdfReader idf)
    {
        // Reference works on its own clone; the original idf is still read to map thermal bridges.
        _referencia = new ModeloEdificio(idf.Clone(), false);
        // Añade los PTs pertinentes a referencia según LIDER, la función revisa si existen previamente los puentes intruducidos a mano
        PuentesTermicosManager.ChangeToPuentesDeReferencia(idf, _referencia.Idf);
        PuentesTermicosManager.InsertPuentes(_referencia); // Algún PT se introduce en referencia en vez de generar aquí por separado

        DemandHVACManager.RemoveExistentesIntroduceIdeales(_referencia, _referencia.Idf);
        NoHabitables.Eliminar(_referencia);
        CerramientosGenerator.Process(_referencia.Idf);
        Acristalamiento.Process(_referencia);
        VentilacionInfiltracionProvider.AgregarInfiltracionesTerciario(_referencia);
        Iluminacion.Add(_referencia.Idf);

        _referencia.Idf.WriteData("Tipo", "Referencia");
    }

    internal static void GetResidencial(IdfReader idf, bool soloObjeto)
    {
        _objeto = new ModeloEdificio(idf, true);

        if (_objeto.Zonas.Acondicionadas.Count == 0)
        {
            ErrorNoAcondicionadas = true;
            return;
        }

        // preprocesos
        ProcedimientoComun.ComunTodosEdificios(_objeto);
        ProcedimientoResidencial.Procesar(_objeto);

        // Elimina ventilación o infiltración de zonas no habitables, solo aplica a terciarios
        ProcedimientoComun.VentilacionNoHabitables(_objeto);
        // Elimina cargas de las zonas no habitables de las tablas que contienen lo introducido en DB
        ProcedimientoComun.EliminaCargasNoHabitables(idf);

        // Comenzamos obrar sobre el edificio objetivo
        // Añade los PTs pertinentes a edificio objetivo
        PuentesTermicosManager.InsertPuentes(_objeto);

        var envolvente = new EnvolventeProcessor(_objeto);
        envolvente.GenerarMurosTerreno();
        envolvente.GenerarSolerasObjeto();

        // Esta debería ser la estructura final de edificio objetivo

        if (!soloObjeto)
        {
            GenerateDemandayQsol(_objeto);
        }

        EquiposSuplementarios.Agregar(_objeto);

        // Agregar resultados de equipos suplementarios

        EquiposSuplementarios.AgregarResultados(_objeto);

        // Al estar creado con idf.Clone(), la propiedad es inmutable, por tanto no hay problema con hacer varios cambios sobre ella

        idf.WriteData("Tipo", "Residencial");
    }

    private static void GenerateDemandayQsol(ModeloEdificio modelo)
    {
        // A separate clone, so replacing HVAC with ideal systems leaves the building model
        // unchanged.
        _demanda = modelo.Idf.Clone();
        DemandHVACManager.RemoveExistentesIntroduceIdeales(modelo, _demanda);
        DemandHVACManager.IntroduceResultadosDemanda(_demanda);

        _demanda.WriteData("Tipo", "Demanda");

        GenerateQsol();
    }

    public static void GenerateQsol()
    {
        // Taken from the project IDF, not the processed model, so none of the preprocessing above
        // reaches the Qsol model.
        _qsol = OBRAVAN.Global.Instance.ProjectIdf.Clone();
        QsolHelper.GeneraModeloQsol(_qsol);
        _qsol.WriteData("Tipo", "Qsol");
    }
}
