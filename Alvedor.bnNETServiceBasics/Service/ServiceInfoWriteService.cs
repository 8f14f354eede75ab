/*
 * Builds a status record for the service console from log-file statistics, entry-assembly data and
 * settings, and hands it to ServiceConsoleDatabaseAdapter to write. Callers either take the
 * heartbeat path, which writes at most once per configured interval, or mark the start and end of
 * busy work, which write at once with a busy flag. A free-text string set through SetInfoText is
 * attached to the next record and cleared once that record has been written. Every public entry
 * returns early when transmission for the service console is switched off, and write failures are
 * logged rather than thrown.
 */
using System;
using ALVEDOR.Logging;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Alvedor.bnNETServiceBasics.Wrapper.ServiceConsole;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Service;

    public class ServiceInfoWriteService
    {
        private readonly IServiceBasicsLogger _logger;
        private readonly IBasicServiceSettings _basicServiceSettings;
        private readonly IServiceConsoleSettings _serviceConsoleSettings;
        private readonly IWindowsServiceSettings _windowsServiceSettings;
        private readonly ServiceLogCreator _serviceLogCreator;
        private readonly ServiceConsoleDatabaseAdapter _serviceConsoleDatabaseAdapter;
        private readonly LogAnalyzer _logAnalyzer;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first heartbeat call writes at once; afterwards it
        /// holds the local time after which the next heartbeat may write.
        /// </summary>
        private DateTime _nextInternalScheduledWriteTime;
        /// <summary>
        /// Static, so the pending text is shared by every instance of this class; it is cleared
        /// with Interlocked so that a concurrent SetInfoText is not lost.
        /// </summary>
        private static string _infoText;

        public ServiceInfoWriteService(
            IServiceBasicsLogger logger,
            IBasicServiceSettings basicServiceSettings,
            IWindowsServiceSettings windowsServiceSettings,
            ServiceConsoleDatabaseAdapter serviceConsoleDatabaseAdapter, 
            ServiceLogCreator serviceLogCreator, 
            LogAnalyzer logAnalyzer, 
            IServiceConsoleSettings serviceConsoleSettings)
        {
            _logger = logger;
            _basicServiceSettings = basicServiceSettings;
            _windowsServiceSettings = windowsServiceSettings;
            _serviceConsoleDatabaseAdapter = serviceConsoleDatabaseAdapter;
            _logAnalyzer = logAnalyzer;
            _serviceConsoleSettings = serviceConsoleSettings;
            _serviceLogCreator = serviceLogCreator;
        }

        public void SetInfoText(string text) => _infoText = text;

        public async Task WriteMyInformationInternalScheduledAsync()
        {
            _logger.LogTrace($"{nameof(ServiceInfoWriteService)}.{nameof(WriteMyInformationInternalScheduledAsync)}()");
            if (_serviceConsoleSettings.DoNotTransmitDataForServiceConsole) return;
            
            if (DateTime.Now > _nextInternalScheduledWriteTime)
            {
                await WriteMyInformationAsync();
                // Set even when the write failed, because WriteMyInformationAsync catches its own
                // errors; with an interval of 5, a write finishing at 10:00 blocks further
                // heartbeats until after 10:05.
                _nextInternalScheduledWriteTime = DateTime.Now.AddMinutes(_serviceConsoleSettings.HeartBeatIntervalForServiceConsole);
                _logger.LogDebug($"{nameof(ServiceInfoWriteService)} next internal scheduled write ~ {_nextInternalScheduledWriteTime}");
            }
        }

            public async Task WriteMyInformationAsync()
            {
                _logger.LogTrace($"{nameof(ServiceInfoWriteService)}.{nameof(WriteMyInformationAsync)}()");
                if (_serviceConsoleSettings.DoNotTransmitDataForServiceConsole) return;
                
                try
                {
                    var logDirectory = _logAnalyzer.GetCurrentLogDirectory();
                    var logLevel = _logAnalyzer.GetCurrentLogLevel();
                    // The four counts go straight into the record, together with the log directory
                    // and log level.
                    var (totalLines, warnings, errors, fatals) = await _logAnalyzer.CountOccurencesAsync();

                    var entryAssembly = Assembly.GetEntryAssembly();
                    // GetEntryAssembly can return null, for example when called from unmanaged
                    // code; the throw lands in the catch below, so the attempt is only logged.
                    if(entryAssembly == null) throw new InvalidOperationException("Konnte Entry Assembly nicht aufloesen");
                    
                    // Read once into a local so the record and the later compare-and-clear refer
                    // to the same string even if SetInfoText runs in between.
                    var infoText = _infoText;
                    var log = _serviceLogCreator.CreateServiceLog(entryAssembly, _windowsServiceSettings.ServiceDisplayName,
                        _serviceConsoleSettings.HeartBeatIntervalForServiceConsole, _basicServiceSettings.BnWinMandant.Value, logDirectory, logLevel, totalLines, warnings, errors, fatals,
                        infoText);

                    _serviceConsoleDatabaseAdapter.WriteToDb(log);

                    // Cleared only after a successful write, so a failed write keeps the text for
                    // the next attempt, and only if no new text was set meanwhile.
                    Interlocked.CompareExchange(ref _infoText, null, infoText); // Reset
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Konnte ServiceconsoleData nicht schreiben!");
                }
            }

            /// <summary>
            /// Same flow as the public overload, but passes the busy flag to CreateServiceLog where
            /// that one passes the heartbeat interval; it does not check the transmit setting
            /// itself, so its callers do.
            /// </summary>
            private async Task WriteMyInformationAsync(bool busy)
            {
                _logger.LogTrace($"{nameof(ServiceInfoWriteService)}.{nameof(WriteMyInformationAsync)}(busy: {busy})");

                try
                {
                    var logDirectory = _logAnalyzer.GetCurrentLogDirectory();
                    var logLevel = _logAnalyzer.GetCurrentLogLevel();
                    var (totalLines, warnings, errors, fatals) = await _logAnalyzer.CountOccurencesAsync();

                    var entryAssembly = Assembly.GetEntryAssembly();
                    if (entryAssembly == null) throw new InvalidOperationException("Konnte Entry Assembly nicht aufloesen");

                    var infoText = _infoText;
                    var log = _serviceLogCreator.CreateServiceLog(entryAssembly, _windowsServiceSettings.ServiceDisplayName, busy, _basicServiceSettings.BnWinMandant.Value, logDirectory,
                        logLevel, totalLines, warnings, errors, fatals, infoText);

                    _serviceConsoleDatabaseAdapter.WriteToDb(log);

                    // Example: text "A" is being written while SetInfoText("B") runs; the compare
                    // finds "B", not "A", so "B" stays for the next record.
                    Interlocked.CompareExchange(ref _infoText, null, infoText); // Reset
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Konnte ServiceconsoleData nicht schreiben!");
                }
            }

            public async Task WriteMyInformationBusyStartAsync()
            {
                _logger.LogTrace($"{nameof(ServiceInfoWriteService)}.{nameof(WriteMyInformationBusyStartAsync)}()");
                if (_serviceConsoleSettings.DoNotTransmitDataForServiceConsole) return;

                try
                {
                    // true marks the start of busy work; WriteMyInformationBusyEndAsync writes the
                    // matching false record.
                    await WriteMyInformationAsync(true);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Konnte ServiceconsoleData nicht schreiben!");
                }
            }

            public async Task WriteMyInformationBusyEndAsync()
            {
                _logger.LogTrace($"{nameof(ServiceInfoWriteService)}.{nameof(WriteMyInformationBusyEndAsync)}()");
                if (_serviceConsoleSettings.DoNotTransmitDataForServiceConsole) return;

                try
                {
                    await WriteMyInformationAsync(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Konnte ServiceconsoleData nicht schreiben!");
                }
            }
        
    }
