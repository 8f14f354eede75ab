/*
 * Loads a named class from a given assembly, checks that it implements IBnNetServerClass and runs
 * its asynchronous Execute method. The constructor builds the class wrapper from namespace and
 * class name, then verifies that an instance was created before checking the interface. That way a
 * missing class is reported with the assembly and namespace to look at rather than as an interface
 * mismatch. Execute passes the ALVEDOR logger to the wrapped class, while the wrapper's own
 * tracing goes through the base class's logger.
 */
using System;
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;
using Alvedor.bnNETServiceBasics.Wrapper.Basics;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Wrapper
{
    /// <summary>
    /// Wrapper for IBnNetServerClass
    /// </summary>
    public class BnNetServerClassWrapper : AlvedorAssemblyWrapper
    {
        private readonly ALVEDOR.Logging.ILogger _logger;
        private readonly BasicsWrapper _basicsWrapper;

        private readonly string _dllName;
        private readonly string _nameSpace;
        private readonly string _className;
        public readonly AlvedorClassWrapper BnNetServerClass;

        public BnNetServerClassWrapper(IServiceBasicsLogger basicsLogger, ALVEDOR.Logging.ILogger logger, IBasicServiceSettings basicServiceSettings, BasicsWrapper basicsWrapper, string dllName, string nameSpace, string className) : base(basicsLogger, basicServiceSettings, dllName)
        {
            Logger.LogTrace("BnNetServerClassWrapper.CTOR");

            _logger = logger;
            _basicsWrapper = basicsWrapper;

            // The '.dll' suffix, added when missing regardless of case, is used for the log and
            // error texts; the base constructor received dllName as given.
            _dllName = dllName;
            if (!_dllName.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase))
                _dllName += ".dll";

            _nameSpace = nameSpace;
            _className = className;

            Logger.LogDebug("Resolving BnNetServerClass {_nameSpace}.{_className} in {_dllName}", _nameSpace, _className, _dllName);
            // The full type name is namespace, '.', class name: "A.B" and "Job" give "A.B.Job".
            BnNetServerClass = new AlvedorClassWrapper(basicsLogger, basicServiceSettings, this, _nameSpace + "." + className);
            EnsureClassIsWrapped();
            EnsureImplementsInterface();
            
            _basicsWrapper.SetClsBnNETErrorLogGlobalSilentErrorAndExceptionRethrowMode(true);
            Logger.LogDebug("BnNetServerClassWrapper CTOR completed");
        }
        
        public async Task Execute()
        {
            Logger.LogTrace("BnNetServerClassWrapper.Execute()");
            // Set again before every run, so each Execute starts with the mode on whatever changed
            // it since construction.
            _basicsWrapper.SetClsBnNETErrorLogGlobalSilentErrorAndExceptionRethrowMode(true);
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context.
            await BnNetServerClass.CallAsyncMethod("Execute", _logger).ConfigureAwait(false);
        }
        
        #region Guards

        private void EnsureImplementsInterface()
        {
            Logger.LogTrace("BnNetServerClassWrapper.EnsureImplementsInterface()");
            if (!WrappedInstanceImplements<IBnNetServerClass>())
                throw new ArgumentException(_className + " is not a valid BnNetServerClass ", nameof(IBnNetServerClass));
        }

        private void EnsureClassIsWrapped()
        {
            Logger.LogTrace("BnNetServerClassWrapper.EnsureClassIsWrapped()");
            if (!ClassIsWrapped)
                throw new InvalidOperationException("Class '" + _className +
                                                    "' is not wrapped properly. Ensure the class exists in the assembly '" + _dllName + "' or check valid namespace '" +
                                                    _nameSpace + "'.");
        }

        #endregion

        #region Helper
        private bool ClassIsWrapped => BnNetServerClass?.WrappedInstance != null;
        /// <summary>
        /// A null wrapper or null instance makes the is-test false, so this check also fails when
        /// nothing was wrapped.
        /// </summary>
        private bool WrappedInstanceImplements<TInterface>() => BnNetServerClass?.WrappedInstance is TInterface;
        #endregion
    }
}
