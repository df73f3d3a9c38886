/*
 * Converts a Thermo RAW file into an mzDB file by reading it with the Thermo RawFileReader library
 * and sending its content to a serializer server reached on a network port; it can also just log
 * the file's metadata. Main parses the command line into ThermoAccessOptions, and RawFileAccess
 * opens and checks the RAW file, then optionally logs its metadata and calls ParseRawFile.
 * ParseRawFile connects to the serializer, creates the mzDB file, writes spectra through
 * SpectrumWriter, then builds and sends metadata, and closes the serializer when the file was
 * created. Errors surface as exceptions that RawFileAccess logs and turns into exit code 1.
 */
using System.Globalization;
using System.Reflection;
using CommandLine;
using CommandLine.Text;
using log4net;
using ThermoAccess.Access;
using ThermoAccess.Model;
using ThermoAccess.Ontology;
using ThermoAccess.Serialization;
using ThermoAccess.Util;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using System.Text;

namespace ThermoAccess
{
    /// <summary>
    /// Entry point class; its methods share only the logger and the cached assembly version, and
    /// pass the parsed options and the open RAW file down as arguments.
    /// </summary>
    internal static class ThermoAccess
    {
        public const string APP_NAME = "ThermoAccess";
        /// <summary>
        /// One logger for the whole class; its output targets come from the log4net configuration
        /// loaded at the start of Main.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ThermoAccess));
        /// <summary>
        /// Read once, when the class is first used, from the running assembly's metadata.
        /// </summary>
        private static readonly Version? _assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

        public static string GetThermoAccessVersion()
        {
            var sb = new StringBuilder();
            sb.Append(_assemblyVersion.Major).Append('.').Append(_assemblyVersion.Minor).Append('.').Append(_assemblyVersion.Build);
            return sb.ToString();
        }

        private static void Main(string[] args)
        {
            // The path is relative, so log4net.config is looked up in the current working
            // directory, not next to the executable.
            log4net.Config.XmlConfigurator.Configure(new FileInfo("log4net.config")); //load the config file
            //Parse parameters and launch appropriate methods
            var parsingResult = Parser.Default.ParseArguments<ThermoAccessOptions>(args);
            // The command-line parser has already printed its own error or help text, which is why
            // this message points to the output above.
            if (!parsingResult.Errors.IsNullOrEmpty())
            {
                s_log.Error(" !!!  ThermoAcess " + GetThermoAccessVersion() + ",  ERROR Parsing Parameters. See message above !!! ");
                Environment.Exit(1);
                return;
            }
            // Only reached after a clean parse, so the options object is fully filled and the
            // required input option is present.
            RawFileAccess(parsingResult.Value);
        }

        /// <summary>
        /// Opens and checks the RAW file, then runs the requested steps. Any exception from the
        /// steps, including a ThermoAccessException from ParseRawFile, is caught here, so the
        /// process does not crash but ends with exit code 1. The finally block releases the RAW
        /// file on every path, including the early returns.
        /// </summary>
        private static void RawFileAccess(ThermoAccessOptions parserOptions)
        {
            // Comes from the required -i option, so it is normally set; the empty check below
            // covers an empty string passed on the command line.
            var inputRawFile = parserOptions.inputFile;
            s_log.Info($" Run ThermoAccess {GetThermoAccessVersion()} using parameters:  {parserOptions} ");
            IRawDataPlus? rawFile = null;
            IRawFileThreadManager? rawFileManager = null;
            try
            {
                // This exception is caught below, logged, and ends the program with exit code 1.
                if (string.IsNullOrEmpty(inputRawFile))
                {
                    s_log.Error("No RAW file specified!");
                    throw new ArgumentException("No RAW file specified exception");
                }

                // Unlike the empty case above, a missing file sets the exit code and returns
                // without throwing, so no stack trace is printed.
                if (!File.Exists(inputRawFile))
                {
                    s_log.Error("The file doesn't exist in the specified location - " + inputRawFile);
                    Environment.ExitCode = 1;
                    return;
                }

                // Create the IRawDataPlus object for accessing the RAW file
                rawFile = RawFileReaderFactory.ReadFile(inputRawFile);

                // RawFileReaderFactory returns an object even when opening fails, so its state has
                // to be checked before any data is read.
                if (!rawFile.IsOpen || rawFile.IsError)
                {
                    s_log.Error("Unable to access the RAW file using the RawFileReader class!");
                    Environment.ExitCode = 1;
                    return;
                }

                // Check for any errors in the RAW file
                if (rawFile.IsError)
                {
                    s_log.Error($"Error opening ({rawFile.FileError}) - {inputRawFile}");
                    return;
                }
                // Displaying metadata is independent of conversion: it runs first and can be
                // combined with scans, metadata or neither.
                if (parserOptions.displayMetaData)
                {
                    // This call also parses the centroid and fitted options through
                    // UsePeakPickingForMs, so malformed level lists are rejected here and land in
                    // the catch block below.
                    DisplayFullMetaData(rawFile, parserOptions);
                }

                // Conversion runs unless both scans and metadata are skipped; with -m and -s
                // together, only the display step above can do anything.
                if (!parserOptions.skipScans || !parserOptions.skipMetaData)
                {
                    ParseRawFile(parserOptions, rawFile);
                }
            }
            catch (Exception ex)
            {
                // Only the message goes to the log; the stack trace is written straight to the
                // console.
                s_log.Error(" An error occured " + ex.Message);
                Console.Write(ex.StackTrace);
                // Setting ExitCode rather than calling Environment.Exit lets the finally block run
                // and close the file before the process ends.
                Environment.ExitCode = 1;
            }
            finally
            {
                s_log.Info(" Close Prg ");
                if (rawFile != null)
                {
                    rawFile.Dispose(); // close file access
                }

                if (rawFileManager != null)
                {
                    rawFileManager.Dispose(); // Release the file lock
                }
            }
        }

        /// <summary>
        /// Runs the conversion in a fixed order: output path, ontology terms, instrument selection,
        /// serializer connection and mzDB creation, spectra, then metadata, then close. Each step
        /// after connection only runs when errMsg is still null, so the first failure stops the
        /// later steps but still reaches the close. The error is thrown only at the end, after the
        /// serializer has been closed.
        /// </summary>
        private static void ParseRawFile(ThermoAccessOptions parserOptions, IRawDataPlus rawFile)
        {
            s_log.Info(" ----- Convert Thermo Raw file to mzdb ------ ");
            // Default output sits next to the input with the extension swapped, for example
            // data/run1.raw becomes data/run1.mzdb. The value is stored back in the options, so
            // later readers of the options see it too.
            if (string.IsNullOrEmpty(parserOptions.output))
            {
                var inputRawFile = parserOptions.inputFile;
                var defaultOutputFile = Path.ChangeExtension(inputRawFile, ".mzdb");
                parserOptions.output = defaultOutputFile;
            }

            // The CSV path is relative to the working directory. A count of zero or less only logs
            // a warning, and conversion carries on without loaded CV terms.
            var nbrCVParamsReadFromFile = ParamsManager.GetParamsManager()
                .LoadOboCsvFile("./Ontology/psi-ms.csv");
            if (nbrCVParamsReadFromFile <= 0)
            {
                s_log.Warn(
                    " ----- No CVParams was loaded from file Ontology\\psi-ms.csv ------ ");
            }


            // Every later scan read goes to the selected device, so the first MS device is chosen
            // here; the run header below also belongs to this device.
            rawFile.SelectInstrument(Device.MS, 1);
            rawFile.IncludeReferenceAndExceptionData = true;
            // Checked before any serializer connection, so throwing here leaves nothing open that
            // would need closing.
            if (rawFile.RunHeaderEx.LastSpectrum < 1)
            {
                throw new ThermoAccessException("No scan found in RAW file, STOP parse process. ");
            }


            string? errMsg = null;
            var serializer = new ServerSerializer();
            // Set only when CreateMzDb succeeds; it alone decides whether CloseSerializer is
            // called at the end.
            var mzDbCreated = false;
            if (parserOptions.skipMetaData == false || parserOptions.skipScans == false)
            {
                // In read-only mode no connection is made and no file is created, so errMsg stays
                // null and the RAW file is still read in full.
                if (parserOptions.readOnly == false)
                {
                    // The port option defaults to 0 when not given, and 0 is taken to mean the
                    // serializer's default port.
                    var serializerPort = parserOptions.port != 0 ? parserOptions.port : ServerSerializer.DEFAULT_SERVER_PORT;
                    if (serializer.InitConnexion(serializerPort))
                    {
                        if (serializer.CreateMzDb(parserOptions.output, parserOptions.IsDiaMode()))
                        {
                            mzDbCreated = true; // Key point To indicate that file must be closed.
                        }
                        else
                        {
                            errMsg = "Unable to create MzDB File " + parserOptions.output + ", STOP parse process. ";
                        }
                    }
                    else
                    {
                        errMsg = "Unable to connect to serializer server, STOP parse process. ";
                    }
                }
            }

            // These lists start empty and are filled only while spectra are written; with -s they
            // reach the metadata factory still empty.
            var massAnalyzerTypes = new List<string>();
            var ionizationTypes = new List<string>();
            if (errMsg == null)
            {
                if (parserOptions.skipScans == false)
                {
                    s_log.Info("--  Write Scans");
                    // The writer gets the serializer even in read-only mode, when no connection
                    // was opened.
                    var spectrumWriter = new SpectrumWriter(serializer, rawFile, parserOptions);
                    // A non-zero return code means failure; it stops the metadata step but not the
                    // close below.
                    var retCode = spectrumWriter.WriteSpectra();
                    // The ionization and mass analyzer types are gathered from the scans while
                    // writing, which is why metadata has to be built after spectra.
                    ionizationTypes = spectrumWriter.GetIonizationTypes();
                    massAnalyzerTypes = spectrumWriter.GetMassAnalyzerTypes();
                    if (retCode != 0)
                    {
                        errMsg = "Error Writing Spectrum ";
                    }
                }

                if (errMsg == null && parserOptions.skipMetaData == false)
                {
                    s_log.Info("--  Create MzdbMetaData");

                    // Metadata is built even in read-only mode, so its RAW-file reading is still
                    // exercised; it is only sent when a server connection exists.
                    var mzDbMetaDataFactory = new MzDbMetaDataFactory(rawFile, parserOptions);
                    var metaData = mzDbMetaDataFactory.CreateMzDbMetaData(ionizationTypes, massAnalyzerTypes);
                    if (parserOptions.readOnly == false)
                    {
                        s_log.Info("--  Write MzdbMetaData");
                        var resultString = serializer.WriteMeDbMetaData(metaData);
                        s_log.Debug(" ---- Write MzdbMetaData result " + resultString);
                        // The server replies with a plain string, and a reply that starts with
                        // ERROR_MSG_PREFIX signals failure; the prefix is cut off so only the
                        // server's message is kept. For example, the prefix followed by "disk
                        // full" becomes "Error Writing MzdbMetaData: disk full".
                        if (resultString.StartsWith(ServerSerializer.ERROR_MSG_PREFIX))
                        {
                            errMsg = "Error Writing MzdbMetaData: " + resultString.Substring(ServerSerializer.ERROR_MSG_PREFIX.Length);
                        }
                    }
                }
            }

            // Closing runs even after a spectra or metadata error, so an mzDB file that was
            // created is always closed before the error is raised.
            if (mzDbCreated)
            {
                var resultString = serializer.CloseSerializer();
                s_log.Debug(" ---- CLOSE result " + resultString);
            }

            if (errMsg != null)
            {
                // The caller, RawFileAccess, logs this message and sets exit code 1.
                throw new ThermoAccessException(errMsg);
            }
        }

        // Displays the meta data of the RAW file, including the 
        // instrument methods and trailer extra fields
        private static void DisplayFullMetaData(IRawDataPlus rawFile, ThermoAccessOptions options)
        {
            // Everything here goes to the log through log4net, so where it actually appears
            // depends on the loaded configuration.
            s_log.Info(" ----- Display Meta Data ------ \n");
            // Shows the peak-picking choice after fitted levels have been removed, so a level
            // listed under both -c and -f shows False here.
            s_log.Info(" --usePeakPickingFor MS1 " + options.UsePeakPickingForMs(1));
            s_log.Info(" --usePeakPickingFor MS2 " + options.UsePeakPickingForMs(2));
            s_log.Info(" --usePeakPickingFor MS3 " + options.UsePeakPickingForMs(3));

            s_log.Info("- General File Information:");
            s_log.Info("\tRAW file\t" + rawFile.FileName);
            s_log.Info("\tComputer Name\t" + rawFile.ComputerName);
            s_log.Info($"\tUser Label count\t{rawFile.UserLabel.Length}");
            s_log.Info($"\tHasInstrumentMethod\t{rawFile.HasInstrumentMethod}");
            var instrumentMethodsCount = rawFile.InstrumentMethodsCount;
            s_log.Info("\tNbr InstrumentMethod" + "\t" + instrumentMethodsCount);
            s_log.Info("\tHasMsData\t" + rawFile.HasMsData);
            s_log.Info($"\tCreation Date\t{rawFile.CreationDate}");
            s_log.Info("\tCreator \t" + rawFile.CreatorId);
            s_log.Info("\t");

            s_log.Info("- File header Information:");
            s_log.Info("\tRAW file version\t" + rawFile.FileHeader.Revision);
            s_log.Info($"\tCreation date\t{rawFile.FileHeader.CreationDate}");
            s_log.Info("\tOperator\t" + rawFile.FileHeader.WhoCreatedId);
            s_log.Info("\tDescription\t" + rawFile.FileHeader.FileDescription);
            s_log.Info("\tFile Type\t" + rawFile.FileHeader.FileType);
            s_log.Info("\tCreated Logon\t" + rawFile.FileHeader.WhoCreatedLogon);
            s_log.Info("\tNumberOfTimesCalibrated\t" + rawFile.FileHeader.NumberOfTimesCalibrated);
            s_log.Info("\tNumberOfTimesModified\t" + rawFile.FileHeader.NumberOfTimesModified);
            s_log.Info("\t");

            s_log.Info("- AutoSamplerInformation Information: ");
            s_log.Info("\tTray Name \t" + rawFile.AutoSamplerInformation.TrayName);
            s_log.Info("\tTray Index \t" + rawFile.AutoSamplerInformation.TrayIndex);
            s_log.Info("\tVial Index \t" + rawFile.AutoSamplerInformation.VialIndex);
            s_log.Info("\tTray Shape \t" + rawFile.AutoSamplerInformation.TrayShape);
            s_log.Info("\t");

            s_log.Info("- Sample Information: ");
            s_log.Info("\tSample Id \t" + rawFile.SampleInformation.SampleId);
            s_log.Info("\tSample Type \t" + rawFile.SampleInformation.SampleType);
            s_log.Info("\tSample Name \t" + rawFile.SampleInformation.SampleName);
            s_log.Info("\tSample Volume \t" + rawFile.SampleInformation.SampleVolume);
            s_log.Info("\tSample Vial \t" + rawFile.SampleInformation.Vial);
            s_log.Info("\tSample injection volume \t" + rawFile.SampleInformation.InjectionVolume);
            s_log.Info("\tSample row number\t" + rawFile.SampleInformation.RowNumber);
            s_log.Info("\tSample dilution factor\t" + rawFile.SampleInformation.DilutionFactor);
            s_log.Info("\tComment \t" + rawFile.SampleInformation.Comment);
            // User text slots that are empty are skipped, so only filled fields appear in the log.
            foreach (var lText in rawFile.SampleInformation.UserText)
            {
                if (!string.IsNullOrEmpty(lText))
                {
                    s_log.Info("\tNext User Text " + lText);
                }
            }

            s_log.Info("\tInjection Vol\t" + rawFile.SampleInformation.InjectionVolume);
            s_log.Info("\tMethod \t" + rawFile.SampleInformation.InstrumentMethodFile);
            s_log.Info("\tRaw File Name \t" + rawFile.SampleInformation.RawFileName);
            s_log.Info("\tProcessing Method \t" + rawFile.SampleInformation.ProcessingMethodFile);
            s_log.Info("\t");

            s_log.Info("- Instrument Method: ");
            foreach (var friendlyName in rawFile.GetAllInstrumentFriendlyNamesFromInstrumentMethod())
            {
                s_log.Info("\tNext Instrument Name\t" + friendlyName);
            }

            foreach (var name in rawFile.GetAllInstrumentNamesFromInstrumentMethod())
            {
                s_log.Info("\tNext True Instrument Name\t" + name);
            }

            // Instrument methods are indexed from 0, so the line prints the current index against
            // the last index, for example 0 On 2 when there are three methods.
            for (var i = 0; i < rawFile.InstrumentMethodsCount; i++)
            {
                s_log.Info(
                    $"\tNext InstrumentMethods {i} On {rawFile.InstrumentMethodsCount - 1} : \n{rawFile.GetInstrumentMethod(i)}");
            }
            s_log.Info("\t");

            s_log.Info($"- Instrument data logged: nbr = {rawFile.InstrumentCount} ");
            s_log.Info("\tUV nbr \t" + rawFile.GetInstrumentCountOfType(Device.UV));
            s_log.Info("\tAnalog nbr \t" + rawFile.GetInstrumentCountOfType(Device.Analog));
            s_log.Info("\tMS nbr \t" + rawFile.GetInstrumentCountOfType(Device.MS));
            s_log.Info("\tMSAnalog nbr \t" + rawFile.GetInstrumentCountOfType(Device.MSAnalog));
            s_log.Info("\tPDA nbr \t" + rawFile.GetInstrumentCountOfType(Device.PDA));
            s_log.Info("\tOther nbr \t" + rawFile.GetInstrumentCountOfType(Device.Other));
            s_log.Info("\tNone nbr \t" + rawFile.GetInstrumentCountOfType(Device.None));
            // Lists the type of every device logged in the file, whatever its kind, using indices
            // from 0 to InstrumentCount minus 1.
            for (var i = 0; i < rawFile.InstrumentCount; i++)
            {
                s_log.Info($"\tInstrument Type\t{rawFile.GetInstrumentType(i)}");
            }

            s_log.Info("\t");

            var thisInstType = Device.MS;
            var thisInstTypeIndex = 1;
            // Instrument data and the run header belong to the selected device, so the first MS
            // device is selected before they are read.
            rawFile.SelectInstrument(thisInstType, thisInstTypeIndex);
            s_log.Info("- Instrument Data: ");
            var instData = rawFile.GetInstrumentData();
            s_log.Info("\tInstrument model\t" + instData.Model);
            s_log.Info("\tInstrument name\t" + instData.Name);
            s_log.Info("\tSerial number\t" + instData.SerialNumber);
            s_log.Info("\tSoftware version\t" + instData.SoftwareVersion);
            s_log.Info("\tFirmware version\t" + instData.HardwareVersion);
            s_log.Info($"\tUnits\t{instData.Units}");
            s_log.Info("\tFlags\t" + instData.Flags);

            var firstScanNumber = rawFile.RunHeaderEx.FirstSpectrum;
            var lastScanNumber = rawFile.RunHeaderEx.LastSpectrum;
            var startTime = rawFile.RunHeaderEx.StartTime;
            var endTime = rawFile.RunHeaderEx.EndTime;

            // Formatted with the current culture, so the decimal separator follows the machine's
            // locale.
            s_log.Info("\tMass resolution: " +
                       rawFile.RunHeaderEx.MassResolution.ToString(CultureInfo.CurrentCulture));
            s_log.Info($"\tNumber of scans: {rawFile.RunHeaderEx.SpectraCount}");
            s_log.Info($"\tScan range: {firstScanNumber} - {lastScanNumber}");
            s_log.Info($"\tTime range: {startTime:F2} - {endTime:F2}");
            s_log.Info($"\tMass range: {rawFile.RunHeaderEx.LowMass:F4} - {rawFile.RunHeaderEx.HighMass:F4}");
            s_log.Info("\n");
            s_log.Info(" Filters: ");
            // Trailer extra fields are the per-scan values the file stores; the index printed is
            // each field's position in the returned header list.
            var trailerData = rawFile.GetTrailerExtraHeaderInformation();
            var arrayIndex = 0;
            s_log.Info(" - Trailer Extra Data Information for each Scans:");
            foreach (var entry in trailerData)
            {
                s_log.Info($"   Field {arrayIndex} = {entry.Label} storing data of type {entry.DataType}");
                arrayIndex++;
            }
        }
    }

    /// <summary>
    /// Command-line options, filled by the CommandLineParser attributes below, plus helpers that
    /// turn the centroid and fitted texts into sets of MS levels. The level sets are parsed on
    /// first use and cached, so later changes to centroid or fitted are not seen.
    /// </summary>
    public class ThermoAccessOptions
    {
        /// <summary>
        /// Uses the ThermoAccess type for its logger name, so its messages show under the same
        /// logger as the main class.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ThermoAccess));


        [Option('m', "noMetadata", Default = false, Required = false,
            HelpText = "Specify that metadata should NOT be parsed.")]
        public bool skipMetaData { get; set; }

        [Option('s', "noScans", Default = false, Required = false,
            HelpText = "Specify that scans should NOT be parsed.")]
        public bool skipScans { get; set; }

        [Option('d', "displayMetadata", Required = false,
            HelpText = "Specify that full meta data should be read ans displayed on standard output.")]
        public bool displayMetaData { get; set; }

        [Option('i', "input", Required = true,
            HelpText = "Thermo Raw File to parse")]
        public string? inputFile { get; set; }

        [Option('o', "output", Required = false,
            HelpText =
                "Output file path (and name). If not specified, same name as input with mzdb extension will be used.")]
        public string? output { get; set; }

        /// <summary>
        /// Holds raw text such as "1,2" or "2"; it is parsed into MS levels only when
        /// UsePeakPickingForMs is first called.
        /// </summary>
        [Option('c', "centroid", Required = false,
            HelpText =
                "Use the peak picking provided by the native Thermo library to get centroid spectra. By default peak picking is disabled. Optional argument allows enabling peak peaking only for selected MS levels and should be a comma-separated list of integers (1,2,3).")]
        public string? centroid { get; set; }

        [Option('f', "fitted", Required = false,
            HelpText =
                "Create fitted spectra from native profile spectra. By default fitted is disabled. Optional argument allows enabling fitted mode only for selected MS levels and should be a comma-separated list of integers (1,2,3).")]
        public string? fitted { get; set; }

        [Option('n', "noise", Required = false,
            HelpText = "Include noise data in scans. By default no noise data is included.")]
        public bool noise { get; set; }

        /// <summary>
        /// When not given the value is 0, which ParseRawFile and ToString treat as no port chosen.
        /// </summary>
        [Option('p', "port", Required = false,
            HelpText = "Specify the serializer server port. Default is 8090.")]
        public int port { get; set; }

        [Option('r', "readOnly", Required = false,
            HelpText =
                "If specified, no file will be created. The application will only parse the raw file (debug purpose)")]
        public bool readOnly { get; set; }

        [Option('a', "acquisitionMode", Required = false,
            HelpText =
                "Specify acquisition mode use for this run, dia ou dda. Default will assume dda")]
        public string? acquisitioMode { get; set; }

        /// <summary>
        /// CommandLineParser reads this property to print usage examples in the generated help
        /// text.
        /// </summary>
        [Usage(ApplicationAlias = "ThermoAccess")]
        public static IEnumerable<Example> examples =>
            new List<Example>()
            {
                new Example("Display metadata only",
                    new ThermoAccessOptions { inputFile = "test.raw", skipMetaData = true, skipScans = true, displayMetaData = true }),
                new Example("Read full data, in centroid mode for MS2",
                    new ThermoAccessOptions
                        { inputFile = "test.raw", noise = true, skipMetaData = false, skipScans = false, centroid = "2" }),
            };

        /// <summary>
        /// Caches for the parsed level lists; null means not parsed yet.
        /// </summary>
        private HashSet<int>? _msPeakPicking;
        private HashSet<int>? _msFittedMode;

        /// <summary>
        /// Builds the multi-line summary written to the log at start-up; flags that are off and
        /// options left empty are left out.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("\nParse file: " + inputFile);
            if (IsDiaMode())
                sb.Append("\nset to DIA mode");
            if (!skipMetaData)
                sb.Append("\nread metadata");
            if (!skipScans)
                sb.Append("\nread scans");
            if (displayMetaData)
                sb.Append("\nDisplay full metadata");
            if (noise)
                sb.Append("\nInclude noise data");

            if (!String.IsNullOrEmpty(centroid))
                sb.Append("\nUse peak picking option " + centroid);

            if (!String.IsNullOrEmpty(fitted))
                sb.Append("\nCreate fitted spectra for " + fitted);

            if (!string.IsNullOrEmpty(output))
            {
                sb.Append("\noutput file: " + output);
            }

            if (port != 0)
            {
                sb.Append("\nuse server port: " + port.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Matches "dia" in any letter case; null, empty or any other value counts as not DIA.
        /// </summary>
        public bool IsDiaMode()
        {
            return !String.IsNullOrEmpty(this.acquisitioMode)
                   && this.acquisitioMode.ToUpper().Equals("DIA");
        }

        /// <summary>
        /// Unlike UsePeakPickingForMs, this does not look at centroid, so a level listed under both
        /// options is fitted.
        /// </summary>
        public bool UseFittedModeForMs(int msLevel)
        {
            if (_msFittedMode == null)
            {
                _msFittedMode = ParseSpectraModeOption(fitted);
            }

            return _msFittedMode.Contains(msLevel);
        }

        /// <summary>
        /// Fitted mode takes precedence over peak picking. For example, with centroid "1,2" and
        /// fitted "2" the cached set ends as {1}, so level 1 returns true and level 2 returns
        /// false. The removal runs on each call, but after the first one there is nothing left to
        /// remove.
        /// </summary>
        public bool UsePeakPickingForMs(int msLevel)
        {
            if (_msPeakPicking == null)
            {
                _msPeakPicking = ParseSpectraModeOption(centroid);
            }

            if (_msFittedMode == null)
            {
                _msFittedMode = ParseSpectraModeOption(fitted);
            }

            // Remove fitted mode from centroid options
            foreach (var v in _msFittedMode)
            {
                if ( _msPeakPicking.Contains(v))
                {
                    _msPeakPicking.Remove(v);
                }
            }
            
            return _msPeakPicking.Contains(msLevel);
        }

        // From a comma-separated string of integers, this method creates and 
        // fills a HashSet of int 
        private static HashSet<int> ParseSpectraModeOption(string? inputString)
        {
            // Empty or null input gives an empty set, meaning no MS level uses that mode.
            var resultSet = new HashSet<int>();
            if (String.IsNullOrEmpty(inputString))
                return resultSet;

            // Parse entry to ensure it doesn't contain invalid characters
            var integerRegex = new System.Text.RegularExpressions.Regex(
                @"^\(?\s*(\d+)?\s*\)?(,|$)");
            // Run on the whole string, this check only looks at the first item, which must be
            // followed by a comma or the end; each later part is checked by the loop.
            if (!integerRegex.IsMatch(inputString))
                throw new ThermoAccessException("Invalid characters in spectra mode, msLevel option " + inputString);
            // Split string on commas and convert each substring into int
            String[] list = inputString.Split(',');
            foreach (var stringParameter in list)
            {
                try
                {
                    // Each part has no commas left, so the match only succeeds when the whole part
                    // is optional parentheses and spaces around an optional number, for example
                    // "2", " 3 " or "(1)". A part such as "2a" fails and is reported through the
                    // catch below.
                    System.Text.RegularExpressions.Match match = integerRegex.Match(stringParameter);
                    if (!match.Success)
                    {
                        throw new ThermoAccessException();
                    }

                    int value;
                    // An empty part, such as in "1,,2" or "()", is skipped instead of rejected.
                    if (match.Groups[1].Success)
                    {
                        // A number too large for int makes int.Parse throw, which the catch turns
                        // into a ThermoAccessException with the offending part.
                        value = int.Parse(match.Groups[1].Value);
                    }
                    else
                    {
                        continue;
                    }

                    // Duplicates are absorbed by the set, so "2,2" yields {2}.
                    resultSet.Add(value);
                }
                catch (Exception exception)
                {
                    // Every failure inside the loop, including the bare exception thrown above, is
                    // wrapped so the message names the part that failed.
                    throw new ThermoAccessException("Cannot parse part of msLevel input '" + stringParameter + "': " +
                                                    exception.Message);
                }
            }

            return resultSet;
        }
    }
}
