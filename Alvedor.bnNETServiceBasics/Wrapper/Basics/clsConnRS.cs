/*
 * Record set access over the DLL's clsConnDB and clsConnRS classes. Construction creates both
 * wrappers and initializes the connection with a given connection string or one resolved from a
 * database family. It then passes the connection instance to the record set's constructor.
 * Navigation, field and update methods forward by name to the record set, DatabaseExecuteSQL calls
 * the connection directly, and Dispose releases the record set, then the connection, then the
 * basics wrappers.
 */
using System;
using System.Reflection;

using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.Basics.Enums;

namespace Alvedor.bnNETServiceBasics.Wrapper.Basics
{
  public class clsConnRS : BasicsWrapper
  {
    #region Fields

    protected AlvedorClassWrapper ClsConnDb { get; }
    protected AlvedorClassWrapper ClsConnRs { get; }
    #endregion

    #region Properties

    public int RecordCount => ClsConnRs.GetIntProperty("RecordCount");
    #endregion

    #region Methods

    private void Connect(string connectionString)
    {
      Logger.LogTrace("clsConnRS.Connect(..)");

      InitClsConnDb(connectionString);
      // Order matters: the connection object must be initialized before it is handed to the record
      // set.
      ClsConnRs.CallConstructor(ClsConnDb.WrappedInstance);
    }

    private void InitClsConnDb(string connectionString)
    {
      Logger.LogTrace("clsConnRS.InitClsConnDb(..)");

      // Looks up the constructor that takes a string and a by-reference int; without it
      // construction fails with the exception below.
      var ctor = ClsConnDb.WrappedType.GetConstructor(new[] { typeof(string), typeof(int).MakeByRefType() });

      if (ctor == null)
      {
        throw new InvalidOperationException("CTOR clsConnDB(string, byref int) not found");
      }
      // Invoking a constructor on an existing object runs it against that instance instead of
      // creating a new one; the int slot starts at 0 and its written-back value is not read.
      ctor.Invoke(ClsConnDb.WrappedInstance, new object[] { connectionString, 0 });
    }

    public void SQL(string sqlStatement)
    {
      Logger.LogTrace($"clsConnRS.SQL({sqlStatement})");
      ClsConnRs.CallVoidMethod(nameof(SQL), sqlStatement);
    }

    public bool EOF()
    {
      Logger.LogTrace("clsConnRS.EOF()");
      return ClsConnRs.CallMethod<bool>("EOF");
    }

    public T get_Field<T>(string fieldName)
    {
      Logger.LogTrace($"{nameof(clsConnRS)}<{typeof(T)}>.{nameof(get_Field)}({fieldName})");
      return ClsConnRs.CallMethod<T>(nameof(get_Field), fieldName);
    }

    public T? get_FieldNullable<T>(string fieldName) where T : struct
    {
      Logger.LogTrace($"{nameof(clsConnRS)}<{typeof(T)}>.{nameof(get_FieldNullable)}({fieldName})");
      var fieldVal = ClsConnRs.CallMethod<object>(nameof(get_FieldNullable), fieldName);
      // Null, DBNull and any value whose text is empty all become null, so an empty string field
      // maps to null too.
      if (null == fieldVal || DBNull.Value == fieldVal || string.IsNullOrEmpty(fieldVal.ToString())) return null;

      // Unboxing needs the stored runtime type to be exactly T; for example, a boxed int read as
      // long throws InvalidCastException.
      return (T)fieldVal;
    }

    public string get_FieldNullableString(string fieldName)
    {
      Logger.LogTrace($"clsConnRS.get_FieldNullableString({fieldName})");
      // Uses the same null rules as get_FieldNullable, but returns the value in its string form.
      var fieldVal = ClsConnRs.CallMethod<object>("get_FieldNullable", fieldName);
      if (null == fieldVal || DBNull.Value == fieldVal || string.IsNullOrEmpty(fieldVal.ToString())) return null;

      return fieldVal.ToString();
    }

    public void MoveFirst()
    {
      Logger.LogTrace("clsConnRS.MoveFirst()");
      ClsConnRs.CallVoidMethod(nameof(MoveFirst));
    }

    public void MoveNext(int anzahl = 1)
    {
      Logger.LogTrace($"{nameof(clsConnRS)}.{nameof(MoveNext)}({anzahl})");
      // Forwards the step count; the default moves one record.
      ClsConnRs.CallVoidMethod(nameof(MoveNext), anzahl);
    }

    public void MoveLast()
    {
      Logger.LogTrace("clsConnRS.MoveLast()");
      ClsConnRs.CallVoidMethod(nameof(MoveLast));
    }

    public void set_Field(string fieldName, object value)
    {
      Logger.LogTrace($"{nameof(clsConnRS)}.{nameof(set_Field)}({fieldName},{value})");
      ClsConnRs.CallVoidMethod(nameof(set_Field), fieldName, value);
    }

    public void Update()
    {
      Logger.LogTrace("clsConnRS.Update()");
      ClsConnRs.CallVoidMethod(nameof(Update));
    }

    public void Delete()
    {
      Logger.LogTrace("clsConnRS.Delete()");
      ClsConnRs.CallVoidMethod(nameof(Delete));
    }

    public void DatabaseExecuteSQL(ref string command, ref object options)
    {
      Logger.LogTrace($"{nameof(clsConnRS)}.{nameof(DatabaseExecuteSQL)}({command},{options})");
      // Both parameters are declared by-reference, so the lookup needs their MakeByRefType forms
      // to match.
      var method = ClsConnDb.WrappedType.GetMethod("ExecuteSQL", new[]
      { typeof(string).MakeByRefType(), typeof(object).MakeByRefType() });

      if (method == null)
      {
        throw new InvalidOperationException(DllName + " - Method 'ClsConnDb.ExecuteSQL(..)' not found.");
      }

      // Values written back by ExecuteSQL are copied into command and options.
      var arguments = new object[] { command, options };
      method.Invoke(ClsConnDb.WrappedInstance, arguments);
      command = (string)arguments[0];
      options = arguments[1];
    }

    public override void Dispose()
    {
      Logger.LogTrace("clsConnRS.Dispose()");
      ClsConnRs.Dispose();

      ClsConnDb.Dispose();

      base.Dispose();
    }
    #endregion

    #region Constructors

    public clsConnRS(string connectionString, IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings)
      : base(logger, basicServiceSettings)
    {
      ClsConnDb = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Basics.bnNETDbConn.clsConnDB");
      ClsConnRs = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Basics.bnNETDbConn.clsConnRS");
      Connect(connectionString);
    }

    public clsConnRS(DatebaseFamily datebaseFamily, IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings)
      : base(logger, basicServiceSettings)
    {
      ClsConnDb = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Basics.bnNETDbConn.clsConnDB");
      ClsConnRs = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Basics.bnNETDbConn.clsConnRS");
      // GetDbConnectionstring works here because the base constructors have already loaded the DLL
      // and prepared the connector.
      Connect(GetDbConnectionstring(datebaseFamily));
    }

    #endregion
  }
}
