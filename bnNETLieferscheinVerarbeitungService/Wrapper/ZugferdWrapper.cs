/*
 * Wraps the DLL named in the base constructor call and drives one class in it through a class
 * wrapper. The constructor creates that class wrapper and then calls its Init with path, login
 * info and own-master-data settings from the basic service settings. Each ComputeAllLieferscheine
 * call first switches the global error log to silent-error and rethrow mode. It then calls the
 * same-named method on the wrapped class and passes the logger.
 */
using bnNETLieferscheinVerarbeitungService.Wrapper.Contracts;
using Alvedor.bnNETServiceBasics;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;
using Alvedor.bnNETServiceBasics.Wrapper.Basics;
using ILogger = ALVEDOR.Logging.ILogger;


namespace bnNETLieferscheinVerarbeitungService.Wrapper
{
    internal class ZugferdWrapper : AlvedorAssemblyWrapper, IZugferdWrapper
    {
        /// <summary>
        /// Must be assigned before Initialize runs, because Initialize calls through it.
        /// </summary>
        private readonly AlvedorClassWrapper _lieferscheinverarbeitungsServiceWrapper;
        private readonly BasicsWrapper _basicsWrapper;
        private const string LieferscheinServiceClassName = "ALVEDOR.Bestellwesen.bnNETZugF20Srv.Verarbeitung.LieferscheinverarbeitungsService";

        public ZugferdWrapper(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings, BasicsWrapper basicsWrapper)
            : base(logger, basicServiceSettings, "bnNETZugF20Srv.dll")
        {
            _basicsWrapper = basicsWrapper;
            // `this` is passed as the owning assembly wrapper, so calls go into the DLL this
            // object wraps.
            _lieferscheinverarbeitungsServiceWrapper = new AlvedorClassWrapper(logger, basicServiceSettings, this, LieferscheinServiceClassName);

            // Runs last in the constructor, after the class wrapper field is set, which means
            // every resolved instance is already initialized.
            Initialize(basicServiceSettings.BnWinPath.Value, basicServiceSettings.BnWinBenutzer.Value, basicServiceSettings.BnWinEigeneGrunddaten, basicServiceSettings.BnWinMandant.Value, basicServiceSettings.LoginInfo);
        }

        public void ComputeAllLieferscheine()
        {
            // Set again before every pass, so the mode is in place on each run.
            _basicsWrapper.SetClsBnNETErrorLogGlobalSilentErrorAndExceptionRethrowMode(true);
            Logger.LogTrace($"{DllName}: LieferscheinverarbeitungsService.{nameof(ComputeAllLieferscheine)}({Logger}) RUN");

            // The target method is found by the name of this method, so renaming it here breaks
            // the call.
            _lieferscheinverarbeitungsServiceWrapper.CallVoidMethod(nameof(ComputeAllLieferscheine), Logger);
        }

        public void Initialize(string bnWinPath, string bnWinBenutzer, bool bnWinEigeneGrunddaten, string mandant, string loginInfo)
        {
            Logger.LogTrace($"{nameof(ZugferdWrapper)}.{nameof(Initialize)}({bnWinPath},{bnWinBenutzer}, {bnWinEigeneGrunddaten}, {mandant})");
            // The argument order path, loginInfo, bnWinEigeneGrunddaten is what gets passed to
            // Init. loginInfo is left out of the trace line above.
            _lieferscheinverarbeitungsServiceWrapper.CallVoidMethod("Init", bnWinPath, loginInfo, bnWinEigeneGrunddaten);
        }
    }
}
