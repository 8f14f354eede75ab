/*
 * Reads the mandant list from the logFirmen table, reaching either SQL Server or an Access file
 * depending on the value MandantSqlConnectionService returns. LoadMandants picks the provider,
 * opens the connection, runs one query and maps each row to a DtoMandant.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Alvedor.bnNETServiceBasics.Dtos;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Service;
using System.Data.SqlClient;

namespace Alvedor.bnNETServiceBasics.Adapter
{
    public class MandantsDatabaseAdapter
    {
        private readonly IServiceBasicsLogger _logger;
        private readonly MandantSqlConnectionService _sqlConnectionService;
        public MandantsDatabaseAdapter(IServiceBasicsLogger logger, MandantSqlConnectionService sqlConnectionService)
        {
            _logger = logger;
            _sqlConnectionService = sqlConnectionService;
        }

        public IEnumerable<DtoMandant> LoadMandants()
        {
            _logger.LogTrace($"{nameof(MandantsDatabaseAdapter)}.{nameof(LoadMandants)}()");
            var mandants = new List<DtoMandant>();

            var pathToDb = _sqlConnectionService.GetConnectionStringMandants();
            IDbConnection conn;

            // Suffix check ignores case: a value ending in ".MDB" goes to OLE DB, while anything
            // else goes through GetConnnectionstring to a SqlConnection.
            if (!pathToDb.EndsWith(".mdb", StringComparison.CurrentCultureIgnoreCase))
            {
                conn = new SqlConnection(_sqlConnectionService.GetConnnectionstring(pathToDb));
            }
            else
            {
                conn = new OleDbConnection(GetAccessConnectionString(pathToDb));
            }
            // Disposes the connection even when Open, the query or a row conversion throws.
            using (conn)
            {
                // The highest firmenID comes first in the returned list.
                var query = "SELECT firmenID, firmenKuerzel, firmenBezeichnung FROM logFirmen ORDER BY firmenID DESC";

                conn.Open();

                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Convert.ToInt32 throws on a DBNull firmenID, while a DBNull text
                            // field becomes an empty string through ToString.
                            mandants.Add(new DtoMandant
                            {
                                firmenID = Convert.ToInt32(dr["firmenID"]),
                                firmenKuerzel = dr["firmenKuerzel"].ToString(),
                                firmenBezeichnung = dr["firmenBezeichnung"].ToString()
                            });
                        }
                    }
                }

                conn.Close();
            }

            // The list is empty when logFirmen has no rows.
            return mandants;
        }

        /// <summary>
        /// Builds a Jet 4.0 OLE DB string and inserts the path without quoting.
        /// </summary>
        private string GetAccessConnectionString(String pathToAccessDb)
        {
            return $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={pathToAccessDb};";
        }
    }
}
