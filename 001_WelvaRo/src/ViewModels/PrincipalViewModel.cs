using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using OBRAVAN.Models;
using OBRAVAN.Reporting.Resultados.XMLCollector;
using WelvaRo.Contracts.Services;
using WelvaRo.Contracts.ViewModels;
using WelvaRo.Core.Models.Features.Helpers;
using WelvaRo.Core.Models.Features.Processing;
using WelvaRo.Helpers;
using WelvaRo.Models;
using WelvaRo.Services;
using Informes.Xml;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static OBRAVAN.Models.Simulador;
using OBRAVAN;
using EpNet;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Threading;
using System.Windows.Controls;
using System.Windows;

namespace WelvaRo.ViewModels;

public partial class PrincipalViewModel : ObservableObject, INavigationAware
{
    [ObservableProperty]
    private bool hayModelo;

    [ObservableProperty]
    private bool hayResultados;

    private readonly ILicenseService _licenseService;
    private readonly IDialogCoordinator _dialogCoordinator;
    private readonly IDatosProyectoFillService _datosProyectoFillService;

    // Global Class

    private Global _global { get; set; }

    #region Observables

    [ObservableProperty]
    private ObservableCollection<Medida> medidaList;

    [ObservableProperty]
    private Medida medida;

    [ObservableProperty]
    private string mensajeSimulacion;

    //Diccionario para guardar el progreso completado por cada simular
    //Solo sirve para la barra de progreso.
    private readonly Dictionary<string, int> _progresoSimulacion = new ();

    //Dialogos
    private ProgressDialogController _controller;
    private CancellationTokenSource _cts;

    private bool guardarMejora;
    #endregion

    // Constructor //
    public PrincipalViewModel(ILicenseService licenseService, IDialogCoordinator dialogCoordinator, IDatosProyectoFillService datosProyectoFillService)
    {
        _global = Global.Instance;
        _datosProyectoFillService = datosProyectoFillService;
        MedidaList = _global.ListaMedidas;
        _licenseService = licenseService;
        _dialogCoordinator = dialogCoordinator;

        // Si es la primera vez que se ejecuta el programa o se ha actualizado, se instala el plugin.
        if (_global.FirstInstall || _global.Updated)
        {
            // The plugin is copied only on a first install or after an update.
            InstaladorPlugin.CopyFiles();
        }

        // Sent once, when the view model is created.
        WeakReferenceMessenger.Default.Send(new UpdateDialogMessage());

        if (string.Equals(_global.DecryptKey, "", StringComparison.OrdinalIgnoreCase))
        {
            _licenseService.CheckLicense();
        }
    }

    #region "Barra Comandos"

    // Método para borrar una medida de la lista
    [RelayCommand]
    private void Delete(Medida medida)
    {
        MedidaList.Remove(medida);
    }

    // Método para Abrir un IDF
    [RelayCommand]
    private async Task AbrirAsync()
    {
        IdfFileService idfFileService = new IdfFileService();
        if (idfFileService.Open()) // Abre el fichero
        {
            var idf = _global.ProjectIdf;

            // The project's measure file is loaded before the data services fill in building and
            // certifier data. A malformed one is reported and left out, as a missing one is.
            try
            {
                Medida = CargarMedida(_global.MedidaTipoFile);
            }
            catch (Exception ex)
            {
                Medida = new Medida();
                _global.Mensaje("Error", ex.Message, true);
            }
            _global.MedidaDeMejora = Medida; // Guarda la medida en el global
            _global.ListaMedidas = new ObservableCollection<Medida>(); // Limpiamos la lista de medidas
            MedidaList = _global.ListaMedidas;

            idf.ReadData("hash");
            idf.WriteData("hash", "0", true);
            idf.GenerateHmacSignature("SyraTix CTE", false, true);

            ActualizaTituloVentana(_global.ProjectIdfFile);
            _datosProyectoFillService.RellenarDatosEdificio();
            _datosProyectoFillService.RellenarDatosCertificador(idf);
            _datosProyectoFillService.CargarDatosalIdf();            
            await CalcularCFIyUGFirstTime(); // Si no lo tiene, calcula por primera vez el CFI y propiedades del vidrio
            // Forces RegeneraEdificio to rebuild the models from the newly opened project before
            // any report is generated.
            EdificioFactory.IsInitialized = false;
            HayResultados = ExistenResultados();
        }

        // This follows whether any project is loaded. A cancelled Open keeps the previous project
        // and the flag stays true.
        if(_global.ProjectIdf != null)
        {
            HayModelo = true;
        }
        else
        {
            HayModelo = false;
        }
    }

    // Método para guardar el IDF
    [RelayCommand]
    private void Guardar()
    {
        IdfFileService idfFileService = new IdfFileService();
        // Results are rechecked after saving because the output file names depend on
        // ProjectIdfFile.
        if (idfFileService.Save()) // Guarda el fichero
        {
            ActualizaTituloVentana(_global.ProjectIdfFile);
            HayResultados = ExistenResultados();
        }
    }

    private async Task CalcularCFIyUGFirstTime()
    {        
        // An empty CFI field marks a project that was never calculated, so the glazing properties
        // and CFI are computed only once per project.
        if (string.IsNullOrEmpty(_global.ProjectIdf.ReadData("CFI"))) // Si no existe el campo CFI, calcula por primera vez el CFI y propiedades del vidrio
        {
            var cts = new CancellationTokenSource();

            var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                NegativeButtonText = "Cancelar"
            };

            _controller = await _dialogCoordinator.ShowProgressAsync(this, "Por favor, espere...",
                "Calculando CFI y propiedades del vidrio por primera vez.", false, settings).ConfigureAwait(false);
            _controller.Canceled += (sender, args) => cts.Cancel();
            _controller.SetIndeterminate();

            try
            {
                var tarea = Task.Run(() => CalcularCFIyUG(), cts.Token);

                // Esperamos que la tarea se complete O que se dispare el timeout
                if (await Task.WhenAny(tarea, Task.Delay(10000, cts.Token)).ConfigureAwait(false) == tarea)
                {
                    await _controller.CloseAsync().ConfigureAwait(false);
                }
                else
                {
                    // El timeout ha ocurrido
                    _controller.SetTitle("Aviso");
                    _controller.SetMessage("El proceso está tardando demasiado. Prueba a reiniciar el programa.");
                    _controller.SetCancelable(true); // Dejamos que el usuario cierre el mensaje
                    // The warning stays until the calculation, which changes the project, ends or
                    // the user closes it; only then does the opening go on.
                    await Task.WhenAny(tarea, Task.Delay(Timeout.Infinite, cts.Token)).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                _controller.SetTitle("Cancelado");
                _controller.SetMessage("El proceso ha sido cancelado.");
            }
            finally
            {
                // Nos aseguramos de que el diálogo se cierre siempre.
                if (_controller.IsOpen)
                {
                    await _controller.CloseAsync().ConfigureAwait(false);
                }
            }                        
        }
    }

    /// <summary>
    /// Glazing U and g values are calculated before the CFI.
    /// </summary>
    private void CalcularCFIyUG()
    {
        WelvaRo.Core.Models.Features.Helpers.UyGCalculator.Calculate(_global.ProjectIdf); // Calcula las propiedades del vidrio por primera vez. Solo en el caso de que no estén calculadas
        CFICalculator.Calcular(_global.ProjectIdf); // Calcula el CFI por primera vez. Solo en el caso de que no esté calculado
    }

    private void ActualizaTituloVentana(string fichero)
    {
        // Only the file name, without its folder, is shown in the title.
        WeakReferenceMessenger.Default.Send(new TitleUpdateMessage("SyraTix CTE - " + Path.GetFileName(fichero)));
    }

    public bool GuardarMejora
    {
        get => guardarMejora;
        set => SetProperty(ref guardarMejora, value);
    }

    /// <summary>
    /// Método que se ejecuta al pulsar el botón de calcular los consumos unitarios.
    /// </summary>
    [RelayCommand]
    private async Task Calcular()
    {       

        _controller = await CreateProgressDialogAsync("Iniciando cálculos", "Por favor, espere...");
        _controller.SetTitle("Creando modelos...");

        try
        {
            // Generar returns true when the model has no conditioned zone. In that case nothing is
            // simulated.
            bool error = await Task.Run(() => EdificioFactory.Generar());
            if (error)
            {
                // The handler is detached before closing, so closing here does not also send an
                // ExitMessage through OnProgressCanceled.
                _controller.Canceled -= OnProgressCanceled;
                await _controller.CloseAsync();
                _global.Mensaje("Error", "No se pueden calcular edificios sin ninguna zona acondicionada.");
                return;
            }

            // Simplificamos el cálculo del máximo
            _controller.Maximum = _global.EsTerciario ? 400 : 300;
            // Entries from an earlier run would otherwise be added into the new sum and start the
            // bar above zero.
            _progresoSimulacion.Clear(); // Aseguramos que el diccionario está vacío

            // Lista de tareas de simulación
            var tasks = new List<Task>
            {
                SimularAsync(EdificioFactory.Objeto, "Simulando..."),
                SimularAsync(EdificioFactory.Demanda, "Simulando..."),
                SimularAsync(EdificioFactory.Qsol, "Simulando...")
            };

            // Si es edificio terciario, añadimos la simulación del modelo de referencia
            if (_global.EsTerciario)
            {
                tasks.Add(SimularAsync(EdificioFactory.Referencia, "Simulando..."));
            }

            // Reseteamos el progreso.
            _controller.SetProgress(0);

            // The simulations run concurrently. WhenAll faults as soon as any one of them faults,
            // so a single failed model sends the whole command to the catch block.
            await Task.WhenAll(tasks);
        }
        catch (Exception ex)
        {
            // Manejo de excepciones
            _global.Log("Error en Calcular: " + ex.Message);
            _global.Mensaje("Error", "Ha ocurrido un error durante el cálculo.", true);
        }
        finally
        {
            // Cerrar el diálogo de progreso y actualizar los resultados
            if (_controller?.IsOpen ?? false)
            {
                await _controller.CloseAsync();
                HayResultados = ExistenResultados();
            }
        }
    }

    [RelayCommand]
    private async Task GenerarHE1()
    {        
        // Same reason as in Calcular. Here only the Qsol simulation reports, against a maximum of
        // 100.
        _progresoSimulacion.Clear(); // Aseguramos que el diccionario está vacío

        bool simular = true;
        if (ExistenResultadosHE1())
        {
            // Answering "No" skips the simulation and reuses the existing Qsol output.
            simular = await PreguntarUsuarioSiSimular();
        }

        try
        {
            if (simular)
            {
                _controller = await CreateProgressDialogAsync("Iniciando cálculos", "Por favor, espere...", 100);
                _controller.SetTitle("Creando modelo Qsol...");
                EdificioFactory.GenerateQsol();
                await SimularHE1Async(EdificioFactory.Qsol); // Crea el modelo y simulamos Qsol

                if (_controller?.IsOpen ?? false)
                {
                    await _controller.CloseAsync();
                    // Cleared so that the finally block does not close it again, and so that
                    // GenerarDocumentacionHE1 can open its own dialog.
                    _controller = null;
                }
            }

            // Checked again after simulating, because a run can finish without producing the Qsol
            // .eso file.
            if (!ExistenResultadosHE1())
            {
                _global.Mensaje("Error", "Se ha producido un error al recoger los resultados de la simulación para el cálculo del Qsol", true);
                return;
            }

            await GenerarDocumentacionHE1(); // Generamos documentación HE1
        }
        catch (Exception ex)
        {
            _global.Log("Error en GenerarHE1: " + ex.Message);
            _global.Mensaje("Error", "Ha ocurrido un error durante la generación HE1.", true);
        }
        finally
        {
            if (_controller?.IsOpen ?? false)
            {
                await _controller.CloseAsync();
            }
        }
    }

    private async Task<bool> PreguntarUsuarioSiSimular()
    {
        var result = await _dialogCoordinator.ShowMessageAsync(
            this,
            "Simulación existente",
            "Ya existen resultados de la simulación. ¿Desea volver a simular?",
            MessageDialogStyle.AffirmativeAndNegative,
            new MetroDialogSettings { AffirmativeButtonText = "Sí", NegativeButtonText = "No" }
        );

        return result == MessageDialogResult.Affirmative;
    }

    /// <summary>
    /// Se ejecuta cuando se pulsa el botón de recoger resultados.
    /// </summary>
    [RelayCommand]
    private async Task RecogerResultados()
    {
        // The _cts field is shared with GenerarDocumentacionHE1. Each run creates its own source
        // and disposes it in finally.
        _cts = new CancellationTokenSource();

        try
        {
            _controller = await CreateProgressDialogAsync("Por favor, espere...", "Generando documentación en la carpeta del proyecto", null, false);
            _controller.Canceled += (sender, e) =>
            {
                _cts.Cancel();
            };
            _controller.SetIndeterminate();

            var generarDocTask = Task.Run(() => GenerarDocumentacion(), _cts.Token);

            // Esperamos que la tarea se complete O que se dispare el timeout
            if (await Task.WhenAny(generarDocTask, Task.Delay(10000, _cts.Token)) == generarDocTask)
            {
                // False when the results are incomplete or when GenerarDocumentacion caught and
                // logged an exception.
                if (await generarDocTask)
                {
                    _global.Mensaje("Aviso", "Documentación generada en la carpeta:\n" + _global.DocumentacionFolder);
                }
                else
                {
                    _global.Mensaje("Error", "Ha habido un error generando la documentación.", true);
                }
            }
            else
            {
                _controller.SetTitle("Aviso");
                _controller.SetMessage("El proceso está tardando demasiado. Prueba a reiniciar el programa.");
                _controller.SetCancelable(true);
                _global.Log("La generación de informes se ha quedado colgada por motivos desconocidos.");
            }
        }
        catch (OperationCanceledException)
        {
            _controller.SetTitle("Cancelado");
            _controller.SetMessage("El proceso ha sido cancelado.");
            _global.Log("Proceso de generación de documentación cancelado por el usuario.");
        }
        catch (Exception ex)
        {
            _global.Mensaje("Error", "Ocurrió un error inesperado.");
            _global.Log("Error inesperado en RecogerResultados: " + ex.Message);
        }
        finally
        {
            if (_controller?.IsOpen ?? false)
            {
                await _controller.CloseAsync();
            }
            _cts?.Dispose();
            _cts = null;
        }
    }

    private Task SimularAsync(IdfReader idf, string simulationTitle)
    {
        _controller.SetTitle(simulationTitle); 

        var tcs = new TaskCompletionSource<bool>();
        var simulador = new Simulador(idf);
        simulador.OnEnergyPlusMessage += MostrarMensaje;    // Mostrar mensajes de EnergyPlus
        simulador.OnSimulationFinished += (error) =>
        {
            // On failure an ExitMessage is sent and the error is shown before the task faults. The
            // caller's catch then shows its own generic error as well.
            if (error.Error)
            {
                WeakReferenceMessenger.Default.Send(new ExitMessage());
                _global.Mensaje("Error", "Error en la simulación " + error.ErrorSimulation + ".", true);
                // TrySet is used so that a second finish event cannot throw on a task that is
                // already completed.
                tcs.TrySetException(new Exception("Error en la simulación"));
            }
            else
            {
                tcs.TrySetResult(true);
            }
        };
        // The returned task completes only when OnSimulationFinished fires. If that event never
        // comes, the awaiting command never finishes.
        simulador.Simular();
        return tcs.Task;
    }

    private Task SimularHE1Async(IdfReader idf)
    {
        _controller.SetTitle("Simulando modelo Qsol..."); // Actualiza el título del diálogo

        var tcs = new TaskCompletionSource<bool>();
        var simulador = new Simulador(idf);
        simulador.OnEnergyPlusMessage += MostrarMensaje;    // Mostrar mensajes de EnergyPlus
        simulador.OnSimulationFinished += (error) =>
        {
            if (error.Error)
            {
                WeakReferenceMessenger.Default.Send(new ExitMessage());
                _global.Mensaje("Error", "Error en la simulación " + error.ErrorSimulation + ".", true);
                tcs.TrySetException(new Exception("Error en la simulación HE1"));
            }
            else
            {
                tcs.TrySetResult(true);
            }
        };
        simulador.Simular();
        return tcs.Task;
    }

    /// <summary>
    /// Sólo ejecuta la recepción de resultados solo para el Qsol
    /// </summary>
    private async Task GenerarDocumentacionHE1()
    {
        _cts = new CancellationTokenSource();
        _controller = await CreateProgressDialogAsync("Por favor, espere...", "Generando documentación HE1 en la carpeta del proyecto", null, false);
        _controller.Canceled += (sender, e) =>
        {
            _cts.Cancel();
        };
        _controller.SetIndeterminate();

        try
        {
            var tarea = Task.Run(() =>
            {
                RegeneraEdificio();
                InformesHE informesHE = new InformesHE(EdificioFactory.ObjetoModel);
                return informesHE.GenerarInformeHE1();
            }, _cts.Token);

            // Esperamos que la tarea se complete O que se dispare el timeout
            if (await Task.WhenAny(tarea, Task.Delay(600000, _cts.Token)) == tarea)
            {
                if (await tarea)
                {
                    _global.Mensaje("Aviso", "Informe HE1 generado en la carpeta:\n" + _global.DocumentacionFolder);
                }
                else
                {
                    _global.Mensaje("Error", "Ha habido un error generando la documentación HE1.", true);
                }
            }
            else
            {
                _controller.SetTitle("Aviso");
                _controller.SetMessage("El proceso está tardando demasiado. Prueba a reiniciar el programa.");
                _controller.SetCancelable(true);
                _global.Log("La generación del informe HE1 se ha quedado colgada por motivos desconocidos.");
            }
        }
        catch (OperationCanceledException)
        {
            _controller.SetTitle("Cancelado");
            _controller.SetMessage("El proceso ha sido cancelado.");
        }
        catch (Exception ex)
        {
            _global.Mensaje("Error", "Ocurrió un error inesperado.");
            _global.Log("Error inesperado en GenerarDocumentacionHE1: " + ex.Message);
        }
        finally
        {
            if (_controller != null)
            {
                await _controller.CloseAsync();
                _controller = null;
            }
            _cts?.Dispose();
            _cts = null;
        }
    }

    private bool ExistenResultadosHE1()
    {
        // HE1 needs only the Qsol .eso file, not its .csv.
        return !String.IsNullOrEmpty(_global.ProjectIdfFile) && File.Exists(_global.EsoTipoFile("Qsol"));
    }

    private async Task<ProgressDialogController> CreateProgressDialogAsync(string title, string message, int? maximum = null, bool isCancelable = true)
    {
        var settings = new MetroDialogSettings
        {
            NegativeButtonText = "Cancelar",
            MaximumBodyHeight = 400,
        };

        var controller = await _dialogCoordinator.ShowProgressAsync(
            this, title, message, isCancelable, settings);

        controller.SetIndeterminate();        
        // Every dialog created here routes Cancel to OnProgressCanceled, in addition to any
        // handler the caller attaches.
        controller.Canceled += OnProgressCanceled;

        if (maximum.HasValue)
        {
            controller.Maximum = maximum.Value;
        }

        return controller;
    }

    /// <summary>
    /// Al cancelar, avisa de la salida y cierra el diálogo de progreso.
    /// </summary>
    private void OnProgressCanceled(object sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new ExitMessage());
        if (_controller != null)
        {
            // Detaching first means a repeated Cancel cannot send ExitMessage twice.
            _controller.Canceled -= OnProgressCanceled;
            _controller.CloseAsync();
        }            
    }

    private async Task<bool> GenerarDocumentacion()
    {
        try
        {
            if (!ExistenResultados())
            {
                return false;
            }
            RegeneraEdificio();
            // The current list is published to the global before collecting, because measures
            // loaded or deleted in the view live only in MedidaList.
            _global.ListaMedidas = this.MedidaList;
            XMLCollector colector = new XMLCollector(EdificioFactory.ObjetoModel);
            // This decides whether the improvement measures are included.
            return await colector.Generar(guardarMejora);
        }
        catch (Exception ex)
        {
            _global.Log("Error generando la documentación.", ex);
            return false;
        }
    }

    private bool ExistenResultados()
    {
        if (String.IsNullOrEmpty(_global.ProjectIdfFile))
        {
            return false;
        }

        // Every scenario needs both its .eso and its .csv output. That is 8 files for tertiary
        // buildings and 6 for residential ones. A single missing file means no results.
        var escenarios = _global.EsTerciario
       ? new[] { "Terciario", "Demanda", "Referencia", "Qsol" }
       : new[] { "Residencial", "Demanda", "Qsol" };

        return escenarios.All(tipo => File.Exists(_global.EsoTipoFile(tipo)) && File.Exists(_global.CsvTipoFile(tipo)));
    }

    private void RegeneraEdificio()
    {
        // The flag is reset by AbrirAsync, so after opening a project the models are rebuilt once
        // and then reused.
        if (!EdificioFactory.IsInitialized) // Solo si no está inicializado regeneramos el edificio
        {
            EdificioFactory.Generar(true); // Generamos Idf,CFM y Csv
        }
    }

    /// <summary>
    /// Método para manejar los mensajes de salida de EnergyPlus.
    /// </summary>
    /// <param name="mensaje"></param>
    private void MostrarMensaje(string mensaje)
    {
        // Si tiene que mostrar una barra de progreso
        if (mensaje.IndexOf("PROGRESS:", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // EnergyPlus progress lines read "<title> PROGRESS: <value>". The text before the
            // marker is the dictionary key, so each simulation needs a distinct title, or one
            // simulation's progress overwrites another's.
            var partes = mensaje.Split(new[] { "PROGRESS:" }, StringSplitOptions.None);
            var simulationTitle = partes[0].Trim();

            //progressValue =  00024
            var progressValueString = partes[1].Trim();

            // Si puedo convertir la cadena a número, muestero la barra de progreso
            if (int.TryParse(progressValueString, out int partialProgressValue))
            {
                // Actualizar el progreso en el diccionario
                _progresoSimulacion[simulationTitle] = partialProgressValue;

                // Actualizar el control de progreso
                _controller.SetProgress(_progresoSimulacion.Values.Sum());
            }

        }
        else if (mensaje.IndexOf("MESSAGE:", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            string textoMensaje = mensaje.Replace("MESSAGE:", "").Trim();

            // Long EnergyPlus messages are cut to fit the dialog. A 70-character message shows its
            // first 50 characters followed by "...".
            if (textoMensaje.Length > 50)
            {
                textoMensaje = textoMensaje.Substring(0, 50) + "...";
            }
            _controller.SetMessage(textoMensaje);
        }
    }
    #endregion

    #region "IOs"
    /// <summary>
    /// Returning to this page writes the edited project data back into the IDF and rechecks whether
    /// results exist on disk.
    /// </summary>
    void INavigationAware.OnNavigatedTo(object parameter)
    {
        ActualizaDatosDeEdificioyCertificador();
    }
    private void ActualizaDatosDeEdificioyCertificador()
    {
        _datosProyectoFillService.CargarDatosalIdf();
        HayResultados = ExistenResultados();
    }


    // Método para importar los datos del certificador de otro IDF
    [RelayCommand]
    private void ImportarDatos()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog
        {
            DefaultExt = ".idf",
            Filter = "Idf files (*.idf)|*.idf|All files (*.*)|*.*"
        };
        if (openFileDialog.ShowDialog() == true)
        {
            // The second IDF is used only as a source of certifier data for the current project.
            var otro = new IdfReader(openFileDialog.FileName);
            _datosProyectoFillService.RellenarDatosCertificador(otro);
        }
    }

    // Método para abrir un MDM Y CARGAR EN LA LISTA DE MEDIDA
    
    [RelayCommand]
    private void CargarMedidasDeMejora(string FilePath = "")
    {
        OpenFileDialog openFileDialog = new OpenFileDialog
        {
            DefaultExt = ".mdm",
            Filter = "Mdm files (*.mdm)|*.mdm|All files (*.*)|*.*"
        };
        if (openFileDialog.ShowDialog() == true)
        {           
            try
            {
                MedidaList.Add(CargarMedida(openFileDialog.FileName));
            }
            catch (Exception ex)
            {
                _global.Mensaje("Error", ex.Message, true);
            }
        }
    }

    private Medida CargarMedida(string FilePath)
    {
        // A missing file yields an empty Medida instead of an error. Opening a project without a
        // measure file therefore still works.
        if (!File.Exists(FilePath))
        {
            return new Medida();
        }

        string xmlString = File.ReadAllText(FilePath);
        try
        {
            return Medida.Deserialize<Medida>(xmlString);
        }
        catch (Exception)
        {
            // The underlying parse error is replaced by a generic message, which the calling
            // commands show.
            throw new Exception("Error al intentar cargar el fichero de medida. Verifica el formato del texto.");
        }
    }

    void INavigationAware.OnNavigatedFrom()
    {
    }

    #endregion
}
