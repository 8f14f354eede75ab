/*
 * Wraps one type from a loaded assembly and drives it entirely through reflection, so callers can
 * build, set up and call it without a compile-time reference. A constructor resolves the type by
 * full name from the AlvedorAssemblyWrapper's WrappedAssembly. It creates the object either with
 * the parameterless constructor or with one that fits given arguments, where arguments that are
 * themselves AlvedorClassWrapper instances stand for the objects they wrap. Later calls look up
 * members on WrappedType by name and argument types and invoke them on WrappedInstance, throwing
 * InvalidOperationException when nothing matches. Dispose clears the instance and the assembly
 * reference, so it has to be the last call.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;

namespace Alvedor.bnNETServiceBasics.Wrapper
{
    /// <summary>
    /// Every member after construction reads WrappedType, and most read WrappedInstance; both are
    /// non-null once a constructor has returned, because each constructor throws otherwise.
    /// </summary>
    public class AlvedorClassWrapper
    {
        private readonly IServiceBasicsLogger _logger;
        private readonly IBasicServiceSettings _basicServiceSettings;

        public Type WrappedType { get; private set; }
        public object WrappedInstance { get; private set; }

        /// <summary>
        /// Not readonly because Dispose sets it to null; error messages read DllName from it.
        /// </summary>
        private AlvedorAssemblyWrapper _assembly;
        private readonly string _className;

        /// <summary>
        /// Builds the object with its public parameterless constructor. Type and instance are both
        /// looked up before either is checked, and both lookups give null for an unknown name,
        /// which the checks below turn into InvalidOperationException.
        /// </summary>
        public AlvedorClassWrapper(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings, AlvedorAssemblyWrapper wrappedAssembly, string className)
        {
            _logger = logger;
            _basicServiceSettings = basicServiceSettings;
            _assembly = wrappedAssembly;
            _className = className;

            WrappedType = _assembly.WrappedAssembly.GetType(_className);
            WrappedInstance = _assembly.WrappedAssembly.CreateInstance(_className);

            if (WrappedType == null)
            {
                throw new InvalidOperationException("Could not get Type for '" + _className + "'");
            }

            if (WrappedInstance == null)
            {
                throw new InvalidOperationException("Could not get Instance for '" + _className + "'");
            }
        }

        /// <summary>
        /// Checks that the type exists, then builds the object through the constructor that fits
        /// constructorParameters; CreateInstance unwraps wrapper arguments, so a wrapper of another
        /// class can be passed where the constructor expects that class.
        /// </summary>
        public AlvedorClassWrapper(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings, AlvedorAssemblyWrapper wrappedAssembly, string className, params object[] constructorParameters)
        {
            _logger = logger;
            _basicServiceSettings = basicServiceSettings;
            _assembly = wrappedAssembly;
            _className = className;

            WrappedType = _assembly.WrappedAssembly.GetType(_className);

            if (WrappedType == null)
            {
                throw new InvalidOperationException("Could not get Type for '" + _className + "'");
            }

            // Throws by itself when no constructor matches, so the check below only guards against
            // a null result.
            CreateInstance(constructorParameters);

            if (WrappedInstance == null)
            {
                throw new InvalidOperationException("Could not get Instance for '" + _className + "'");
            }
        }

        /// <summary>
        /// Two passes over args: the first builds the signature for GetConstructor and the second
        /// the values to pass. Both unwrap wrappers the same way, so signature and values line up.
        /// Example: args (wrapper of a Foo, 5) give types (Foo, Int32) and values (the Foo object,
        /// 5). A null argument throws NullReferenceException in the first pass because its type is
        /// read.
        /// </summary>
        private void CreateInstance(params object[] args)
        {
            _logger.LogTrace($"{WrappedType.Name}: {nameof(AlvedorClassWrapper)}.{nameof(CreateInstance)}({args.Length} args)");

            var types = new Type[args.Length];

            for (var i = 0; i < args.Length; i++)
            {
                // A wrapped argument is matched by the type it wraps, not by AlvedorClassWrapper
                // itself.
                if (args[i] is AlvedorClassWrapper wrappedClass)
                    types[i] = wrappedClass.WrappedType;
                else
                    types[i] = args[i].GetType();
            }

            var constructorInfo = WrappedType.GetConstructor(types);

            if (constructorInfo == null)
                throw new InvalidOperationException(_className + ".CTOR with specified parameters not found");

            var realArgs = new object[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] is AlvedorClassWrapper wrappedClass)
                    realArgs[i] = wrappedClass.WrappedInstance;
                else
                    realArgs[i] = args[i];
            }

            // Exceptions thrown inside the constructor reach the caller wrapped in
            // TargetInvocationException.
            WrappedInstance = constructorInfo.Invoke(realArgs);
        }

        /// <summary>
        /// Calls a lower-case init(string, string, bool, ref string) with the settings' path, login
        /// info, flag and "extern". Whatever the method writes back through the by-ref fourth
        /// parameter lands in the local arguments array and is dropped. A missing method leaves
        /// result null, so a missing method and a false return end in the same exception, while a
        /// non-bool return fails at the unboxing.
        /// </summary>
        public void initExtern()
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.initExtern()");

            var types = new[]
            {
                typeof(string),
                typeof(string),
                typeof(bool),
                typeof(string).MakeByRefType()
            };

            var arguments = new object[]
            {
                _basicServiceSettings.BnWinPath.Value,
                _basicServiceSettings.LoginInfo,
                _basicServiceSettings.BnWinEigeneGrunddaten,
                "extern"
            };

            var method = WrappedType.GetMethod("init", types);

            var result = method?.Invoke(WrappedInstance, arguments);

            if (result == null || !(bool)result)
                throw new InvalidOperationException(WrappedType.Name + " initializing extern failed.");

            _logger.LogDebug(WrappedType.Name + " initialized extern.");
        }

        /// <summary>
        /// Same sequence as initExtern but for a method named Init; GetMethod compares names
        /// case-sensitively, so only that exact spelling is found.
        /// </summary>
        public void InitExtern()
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.InitExtern()");

            var types = new[]
            {
                typeof(string),
                typeof(string),
                typeof(bool),
                typeof(string).MakeByRefType()
            };

            var arguments = new object[]
            {
                _basicServiceSettings.BnWinPath.Value,
                _basicServiceSettings.LoginInfo,
                _basicServiceSettings.BnWinEigeneGrunddaten,
                "extern"
            };

            var method = WrappedType.GetMethod("Init", types);

            var result = method?.Invoke(WrappedInstance, arguments);

            if (result == null || !(bool)result)
                throw new InvalidOperationException(WrappedType.Name + " initializing extern failed.");

            _logger.LogDebug(WrappedType.Name + " initialized extern.");
        }

        /// <summary>
        /// Tries init(string, string, bool) first. Only if that overload is missing does it try
        /// init(string, string, string), passing the flag as its ToString() text, so a true flag
        /// arrives as "True". If neither exists, result stays null and the same exception is
        /// thrown.
        /// </summary>
        public void init()
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.init()");

            var types = new[]
            {
                typeof(string),
                typeof(string),
                typeof(bool)
            };

            var arguments = new object[]
            {
                _basicServiceSettings.BnWinPath.Value,
                _basicServiceSettings.LoginInfo,
                _basicServiceSettings.BnWinEigeneGrunddaten
            };

            var method = WrappedType.GetMethod("init", types);

            if (method == null)
            {
                types = new[]
                {
                    typeof(string),
                    typeof(string),
                    typeof(string)
                };

                arguments = new object[]
                {
                    _basicServiceSettings.BnWinPath.Value,
                    _basicServiceSettings.LoginInfo,
                    _basicServiceSettings.BnWinEigeneGrunddaten.ToString()
                };

                method = WrappedType.GetMethod("init", types);
            }

            var result = method?.Invoke(WrappedInstance, arguments);

            if (result == null || !(bool)result)
                throw new InvalidOperationException(WrappedType.Name + " initializing failed.");

            _logger.LogDebug(WrappedType.Name + " initialized.");
        }

        /// <summary>
        /// Unlike init, there is no string fallback: only Init(string, string, bool) is tried.
        /// </summary>
        public void Init()
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.Init()");

            var types = new[]
            {
                typeof(string),
                typeof(string),
                typeof(bool)
            };

            var arguments = new object[]
            {
                _basicServiceSettings.BnWinPath.Value,
                _basicServiceSettings.LoginInfo,
                _basicServiceSettings.BnWinEigeneGrunddaten
            };

            var method = WrappedType.GetMethod("Init", types);

            var result = method?.Invoke(WrappedInstance, arguments);

            if (result == null || !(bool)result)
                throw new InvalidOperationException(WrappedType.Name + " initializing failed.");

            _logger.LogDebug(WrappedType.Name + " initialized.");
        }

        /// <summary>
        /// Hands value to reflection as it is, without the Convert step the typed getters below
        /// use.
        /// </summary>
        public void SetProperty(string propertyname, object value)
        {
            _logger.LogTrace($"{WrappedType.Name}: {nameof(AlvedorClassWrapper)}.{nameof(SetProperty)}({propertyname}, {value})");

            var propertyInfo = ResolveProperty(propertyname);

            propertyInfo.SetValue(WrappedInstance, value, null);
        }

        /// <summary>
        /// Convert.ToBoolean turns null into false and any non-zero number into true. Text must
        /// read "True" or "False" in any letter case, otherwise FormatException is thrown.
        /// </summary>
        public bool GetBoolProperty(string propertyname)
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.GetBoolProperty()");

            var propertyInfo = ResolveProperty(propertyname);

            return Convert.ToBoolean(propertyInfo.GetValue(WrappedInstance, null));
        }

        public string GetStringProperty(string propertyname)
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.GetStringProperty()");

            var propertyInfo = ResolveProperty(propertyname);

            // A null value gives null.
            return propertyInfo.GetValue(WrappedInstance, null)?.ToString();
        }

        /// <summary>
        /// Convert.ToInt32 turns null into 0 and rounds fractions to the nearest even number (2.5
        /// gives 2, 3.5 gives 4). It throws OverflowException outside the Int32 range.
        /// </summary>
        public int GetIntProperty(string propertyname)
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.GetIntProperty()");

            var propertyInfo = ResolveProperty(propertyname);

            return Convert.ToInt32(propertyInfo.GetValue(WrappedInstance, null));
        }

        /// <summary>
        /// Casts without converting, so a boxed value must unbox to exactly T. An int property read
        /// as long throws InvalidCastException, and a null read as a non-nullable value type throws
        /// NullReferenceException.
        /// </summary>
        public T GetProperty<T>(string propertyname)
        {
            _logger.LogTrace($"{WrappedType.Name}: {nameof(AlvedorClassWrapper)}.{nameof(GetIntProperty)}<{typeof(T)}>()");

            var propertyInfo = ResolveProperty(propertyname);

            return (T)propertyInfo.GetValue(WrappedInstance, null);
        }

        /// <summary>
        /// Convert.ToByte turns null into 0 and throws OverflowException outside 0 to 255, for
        /// example for 256 or -1.
        /// </summary>
        public byte GetByteProperty(string propertyname)
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.GetIntProperty()");

            var propertyInfo = ResolveProperty(propertyname);

            return Convert.ToByte(propertyInfo.GetValue(WrappedInstance, null));
        }

        public DateTime GetDateTimeProperty(string propertyname)
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.GetIntProperty()");

            var propertyInfo = ResolveProperty(propertyname);

            // A DateTime value is returned as it is, with its fraction of a second and its kind;
            // text is parsed using the current culture.
            return Convert.ToDateTime(propertyInfo.GetValue(WrappedInstance, null));
        }

        /// <summary>
        /// The shared lookup behind every property accessor. GetProperty by name alone finds only
        /// public properties and matches names case-sensitively.
        /// </summary>
        private PropertyInfo ResolveProperty(string propertyname)
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.ResolveProperty(" + propertyname + ")");

            var propertyInfo = WrappedType.GetProperty(propertyname);

            if (propertyInfo == null)
            {
                throw new InvalidOperationException(_assembly.DllName + " - Property '" + propertyname + "' not found in '" + _className + "'.");
            }

            return propertyInfo;
        }

        /// <summary>
        /// Picks the overload that fits the runtime types of args and discards any return value.
        /// Unlike CreateInstance, wrappers are not unwrapped here, so callers pass WrappedInstance
        /// themselves. With no args the parameterless overload is chosen.
        /// </summary>
        public void CallVoidMethod(string methodName, params object[] args)
        {
            _logger.LogTrace($"{WrappedType.Name}: {nameof(AlvedorClassWrapper)}.{nameof(CallVoidMethod)}({methodName}, {args.Length} args)");

            var types = new Type[args.Length];

            for (var i = 0; i < args.Length; i++)
            {
                types[i] = args[i].GetType();
            }

            var methodInfo = WrappedType.GetMethod(methodName, types);

            if (methodInfo == null)
            {
                throw new InvalidOperationException(_assembly.DllName + " - Method '" + methodName + "' not found in '" + _className + "'.");
            }

            methodInfo.Invoke(WrappedInstance, args);
        }

        /// <summary>
        /// The method runs before its return value is checked, so a synchronous method executes
        /// fully and only then raises the "not asynchronous" exception. A Task&lt;T&gt; is awaited
        /// but its result is dropped, and a faulted task rethrows at the await.
        /// </summary>
        public async Task CallAsyncMethod(string methodName, params object[] args)
        {
            _logger.LogTrace($"{WrappedType.Name}: {nameof(AlvedorClassWrapper)}.{nameof(CallAsyncMethod)}({methodName}, {args.Length} args)");

            var types = args.Select(arg => arg.GetType()).ToArray();
            var methodInfo = WrappedType.GetMethod(methodName, types);

            if (methodInfo == null)
                throw new InvalidOperationException(_assembly.DllName + " - Async method '" + methodName + "' not found in '" + _className + "'.");

            var result = methodInfo.Invoke(WrappedInstance, args);

            if (result is Task task)
                await task;
            else
                throw new InvalidOperationException("Method '" + methodName + "' is not asynchronous.");
        }

        /// <summary>
        /// A void method yields null, which casts to a reference T but throws for a non-nullable
        /// value type.
        /// </summary>
        public T CallMethod<T>(string methodName, params object[] args)
        {
            _logger.LogTrace($"{WrappedType.Name}: {nameof(AlvedorClassWrapper)}.{nameof(CallMethod)}({methodName}, {args.Length} args)");

            var types = new Type[args.Length];

            for (var i = 0; i < args.Length; i++)
            {
                types[i] = args[i].GetType();
            }

            var methodInfo = WrappedType.GetMethod(methodName, types);

            if (methodInfo == null)
            {
                throw new InvalidOperationException(_assembly.DllName + " - Method '" + methodName + "' not found in '" + _className + "'.");
            }

            return (T)methodInfo.Invoke(WrappedInstance, args);
        }

        /// <summary>
        /// indicesOfRefParamsInArgs lists the positions whose types become by-ref types for the
        /// lookup. Example: indices {1} with args ("a", 0) give types (String, Int32&amp;).
        /// Reflection writes by-ref results back into args, so a caller that passed its own array
        /// reads them there afterwards.
        /// </summary>
        public T CallMethodWithByRefParameters<T>(string methodName, int[] indicesOfRefParamsInArgs, params object[] args)
        {
            _logger.LogTrace($"{WrappedType.Name}: {nameof(AlvedorClassWrapper)}.{nameof(CallMethodWithByRefParameters)}({methodName}, {args.Length} args)");

            var types = new Type[args.Length];

            for (var i = 0; i < args.Length; i++)
            {
                if (indicesOfRefParamsInArgs.Contains(i))
                    types[i] = args[i].GetType().MakeByRefType();
                else
                    types[i] = args[i].GetType();
            }

            var methodInfo = WrappedType.GetMethod(methodName, types);

            if (methodInfo == null)
            {
                throw new InvalidOperationException(_assembly.DllName + " - Method '" + methodName + "' not found in '" + _className + "'.");
            }

            return (T)methodInfo.Invoke(WrappedInstance, args);
        }

        /// <summary>
        /// Runs the matching constructor again on the existing WrappedInstance rather than creating
        /// a new object; invoking a ConstructorInfo with a target re-initialises that object in
        /// place.
        /// </summary>
        public void CallConstructor(params object[] args)
        {
            _logger.LogTrace($"{WrappedType.Name}: {nameof(AlvedorClassWrapper)}.{nameof(CallConstructor)}({args.Length} args)");

            var types = new Type[args.Length];

            for (var i = 0; i < args.Length; i++)
            {
                types[i] = args[i].GetType();
            }

            var methodInfo = WrappedType.GetConstructor(types);

            if (methodInfo == null)
            {
                throw new InvalidOperationException($"{_assembly.DllName} - Ctor with these '{args}' ({args.Length}) arguments not found in '{_className}'.");
            }

            methodInfo.Invoke(WrappedInstance, args);
        }

        /// <summary>
        /// Calls a public Dispose on the wrapped object if one exists, then drops both references.
        /// Later calls would pass a null target or read DllName from a null assembly, so the
        /// wrapper is not meant to be used again.
        /// </summary>
        public void Dispose()
        {
            _logger.LogTrace(WrappedType.Name + ": AlvedorClassWrapper.Dispose()");

            var methodinfo = WrappedType.GetMethod("Dispose");

            methodinfo?.Invoke(WrappedInstance, null);

            WrappedInstance = null;
            _assembly = null;
        }
    }
}
