/*
 * Writes a service-log record to the service-console database, optionally switching to an
 * explicitly configured mandant while the write runs. WriteToDb logs in through the mandant
 * object, reads the connection string from BasicsWrapper and checks whether the database supports
 * the service console. If it does, it inserts or updates the record, and it relogs in a finally
 * block.
 */
using Alvedor.bnNETServiceBasics.Wrapper.Basics;
using Alvedor.bnNETServiceBasics.Wrapper.ServiceConsole;
using Alvedor.bnNETServiceBasics.Logging.Contracts;

namespace Alvedor.bnNETServiceBasics.Service;

    public class ServiceConsoleDatabaseAdapter
    {
        private readonly IServiceBasicsLogger _logger;
        private readonly ServiceConsoleCoreWrapper _serviceConsoleCoreWrapper;
        /// <summary>
        /// Null when the three-argument constructor is used; the ?. calls below then do nothing, so
        /// the write runs under the current login.
        /// </summary>
        private readonly ServiceConsoleDatabaseAdapterMandant?_explicitMandant;
        private readonly BasicsWrapper _basicsWrapper;

        public ServiceConsoleDatabaseAdapter(IServiceBasicsLogger logger, ServiceConsoleCoreWrapper serviceConsoleCoreWrapper, ServiceConsoleDatabaseAdapterMandant explicitMandant, BasicsWrapper basicsWrapper)
        {
            _logger = logger;
            _serviceConsoleCoreWrapper = serviceConsoleCoreWrapper;
            _explicitMandant = explicitMandant;
            _basicsWrapper = basicsWrapper;
        }

        public ServiceConsoleDatabaseAdapter(IServiceBasicsLogger logger, ServiceConsoleCoreWrapper serviceConsoleCoreWrapper, BasicsWrapper basicsWrapper)
        {
            _logger = logger;
            _serviceConsoleCoreWrapper = serviceConsoleCoreWrapper;
            _basicsWrapper = basicsWrapper;
            _explicitMandant = null;
        }

        public void WriteToDb(DtoServiceLog dtoServiceLog)
        {
            _logger.LogTrace("ServiceConsoleDatabaseAdapter.WriteToDb()");

            // Runs before the try, so the finally relog only follows a login call that returned;
            // if the login throws, the exception leaves WriteToDb with no relog.
            this.LogInExplicitIfConfigured();

            try
            {
                var bnwinConnectionString = _basicsWrapper.GetgrddatDbConnectionBnWinStyle();

                if (_serviceConsoleCoreWrapper.IsDatabaseSupported())
                    _serviceConsoleCoreWrapper.InsertUpdateAtDatabase(dtoServiceLog, bnwinConnectionString);
                else
                    _logger.LogInfo("System does not support Serviceconsole. DLL missing, DB-Table missing or it is not a SQL Database.");
            }
            finally
            {
                RelogInExplicitIfConfigured();
            }
        }

        private void RelogInExplicitIfConfigured()
        {
            _explicitMandant?.RelogInExplicit();
        }

        private void LogInExplicitIfConfigured()
        {
            _explicitMandant?.LogInExplicit();
        }
    }
