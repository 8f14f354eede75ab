// Stand-in for the ERP suite's bnNetBasics.dll (the host program's library, not rebuilt): only the
// types and members the project's wrappers reach by name. Databases are the stand-in
// installation's bnContrl.ini and rows kept in memory; no SQL engine is rebuilt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;

/// <summary>Field kinds of the master-data table, with FeldType's numbers.</summary>
public enum enumFeldtyp
{
    Alt = -1,
    Allgemein = 0,
    Mandantenbezogen = 10,
    Benutzerbezogen = 20
}

namespace ALVEDOR.Basics.bnNETGrdSrv
{
    /// <summary>Master-data values, kept per key and field type for the process.</summary>
    public class clsBnNETGrdSrv
    {
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public bool NoInterneTabelle { get; set; }

        public bool init(string appPath, string loginInfo, bool eigeneGrundDaten, ref string info) => init(appPath, loginInfo, eigeneGrundDaten);

        public bool init(string appPath, string loginInfo, bool eigeneGrundDaten) => Directory.Exists(appPath);

        public string Lesen(string key, enumFeldtyp feldtyp)
        {
            lock (Values)
                return Values.TryGetValue(feldtyp + "|" + key, out var value) ? value : string.Empty;
        }

        public void SchreibenDirekt(string key, enumFeldtyp feldtyp, string value)
        {
            lock (Values)
                Values[feldtyp + "|" + key] = value;
        }
    }
}

namespace ALVEDOR.Basics.bnNETDBConnect
{
    /// <summary>Database families, with DatebaseFamily's numbers.</summary>
    public enum DBArten
    {
        Adressen = 0, Projekt = 1, Regie = 2, Journal = 3, Grunddaten = 4, Bestelldaten = 5, Barverkauf = 6,
        BarverkaufProtokoll = 7, Wartung = 8, Geschichte = 9, Termindaten = 10, Archivdaten = 11, Preisspiegel = 12,
        Hauptlager = 13, HauptlagerProtokoll = 14, Referenzdaten = 15, Personal = 16, Bautagebuch = 17, Geraete = 18,
        Eingangsrechnungsbuch = 19, Aktivitaetenmanagement = 20, Montageauftragsjournal = 21, Artikelverzeichnis = 22,
        Benutzerdaten = 23, Katalogssteuerdatei = 24, ArtikeldatenbankSql = 25
    }

    public class DBConnect
    {
        private string _appPath;

        public bool Init(string appPath, string loginInfo, bool eigeneGrundDaten, ref string info)
        {
            _appPath = appPath;
            return true;
        }

        /// <summary>The connection of a database family from section DBPfade of bnContrl.ini.</summary>
        public string GetDBPfad(DBArten art) => IniFile.Read(Path.Combine(_appPath, "bnContrl.ini"), "DBPfade", art.ToString()) ?? string.Empty;
    }
}

namespace ALVEDOR.Basics.bnNETBasis
{
    public class clsBnNETErrorLog
    {
        public bool GlobalSilentErrorAndExceptionRethrowMode { get; set; }

        public bool Init(string appPath, string loginInfo, bool eigeneGrundDaten) => true;
    }
}

namespace ALVEDOR.Basics.bnNETDbConn
{
    /// <summary>A connection: its tables are rows kept in memory, shared by all connections to the same database.</summary>
    public class clsConnDB
    {
        private static readonly Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> Databases =
            new Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>();

        internal Dictionary<string, List<Dictionary<string, object>>> Tables { get; private set; }

        public clsConnDB()
        {
        }

        public clsConnDB(string connection, ref int error)
        {
            lock (Databases)
            {
                if (!Databases.TryGetValue(connection, out var tables))
                    Databases[connection] = tables = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
                Tables = tables;
            }
            error = 0;
        }

        internal List<Dictionary<string, object>> Table(string name)
        {
            if (!Tables.TryGetValue(name, out var rows))
                Tables[name] = rows = new List<Dictionary<string, object>>();
            return rows;
        }

        /// <summary>Only "DELETE FROM table" is understood: it empties the table.</summary>
        public void ExecuteSQL(ref string command, ref object options)
        {
            var match = Regex.Match(command, @"^\s*DELETE\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new NotSupportedException("The stand-in runs no SQL engine: " + command);
            Table(match.Groups[1].Value).Clear();
        }
    }

    /// <summary>A record set over all rows of the table named after FROM; set_Field on EOF starts a new row that Update adds.</summary>
    public class clsConnRS
    {
        private clsConnDB _connection;
        private List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();
        private Dictionary<string, object> _newRow;
        private int _position;

        public int RecordCount => _rows.Count;

        public clsConnRS()
        {
        }

        public clsConnRS(clsConnDB connection)
        {
            _connection = connection;
        }

        public void SQL(string statement)
        {
            var match = Regex.Match(statement, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new NotSupportedException("No table in: " + statement);
            _rows = _connection.Table(match.Groups[1].Value);
            _newRow = null;
            _position = 0;
        }

        public bool EOF() => _position >= _rows.Count;

        public object get_Field(string name) => Current[name];

        public object get_FieldNullable(string name) => Current.TryGetValue(name, out var value) ? value : null;

        public void set_Field(string name, object value)
        {
            if (EOF() && _newRow == null)
                _newRow = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            (_newRow ?? Current)[name] = value;
        }

        public void Update()
        {
            if (_newRow == null) return;
            _rows.Add(_newRow);
            _newRow = null;
            _position = _rows.Count - 1;
        }

        public void Delete() => _rows.RemoveAt(_position);

        public void MoveFirst() => _position = 0;

        public void MoveNext(int anzahl) => _position = Math.Min(_position + anzahl, _rows.Count);

        public void MoveLast() => _position = Math.Max(_rows.Count - 1, 0);

        private Dictionary<string, object> Current
        {
            get
            {
                if (EOF()) throw new InvalidOperationException("No current record (EOF).");
                return _rows[_position];
            }
        }
    }
}

namespace ALVEDOR.Connector.Lager.bnNetLagerSrv
{
    /// <summary>Stock quantities from section Lagermengen of the installation's bnContrl.ini.</summary>
    public class ClsbnNetLagerSrv
    {
        private string _appPath;

        public bool Init(string appPath, string loginInfo, bool eigeneGrundDaten)
        {
            _appPath = appPath;
            return Directory.Exists(appPath);
        }

        public bool LagermengefuerArtikelGesamt(string artikel, ref decimal menge, ref string fehler)
        {
            var value = IniFile.Read(Path.Combine(_appPath ?? string.Empty, "bnContrl.ini"), "Lagermengen", artikel);
            if (value == null || !decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out menge))
            {
                fehler = "Artikel '" + artikel + "' hat keinen Lagerbestand.";
                return false;
            }

            fehler = string.Empty;
            return true;
        }
    }
}
