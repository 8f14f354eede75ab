/*
 * Reads Bnwinlocal.ini from the base class's BnwinlocalPath and derives the program folder from
 * it. ReadBnWinPathFromBnwinLocalini first tries the UNC mapping entry whose UNC side equals the
 * StartUp AppPath, then AppPath itself, and returns the first that exists as a directory, else
 * null. Both steps call GetAppPath, so AppPath is read twice per lookup.
 */
using System;
using System.IO;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;


namespace Alvedor.bnNETServiceBasics.IniReader
{
	public class BnwinLocalIniReader : BnWinWrapper
	{
		private readonly IServiceBasicsLogger _logger;
		private readonly NativeMethods _nativeMethods;

		private const string BnwinlocalIni = "Bnwinlocal.ini";

		public BnwinLocalIniReader(IServiceBasicsLogger logger, NativeMethods nativeMethods) : base(logger)
		{
			_logger = logger;
			_nativeMethods = nativeMethods;
		}

		public string GetValue(string sektion, string key, string standardwert)
		{
			_logger.LogTrace($"{nameof(BnwinLocalIniReader)}.{nameof(GetValue)}({sektion}, {key}, {standardwert})");
			return _nativeMethods.GetIniValue(sektion, key, standardwert, Path.Combine(BnwinlocalPath, BnwinlocalIni));
		}


		public string ReadBnWinPathFromBnwinLocalini()
		{	
			_logger.LogInfo("Try to get BnWinPath from Bnwinlocal.ini");

			try
			{
				var appPathUnc = GetAppPathUnc();
				_logger.LogTrace("Try path (UNC) : '" + appPathUnc + "'");
				if (Directory.Exists(appPathUnc))
				{
					_logger.LogInfo("AppPathsUNC path: '" + appPathUnc + "'");
					return appPathUnc;
				}

				var appPath = GetAppPath();
				_logger.LogTrace("Try path : '" + appPath + "'");
				if (Directory.Exists(appPath))
				{
					_logger.LogInfo("AppPath: '" + appPath + "'");
					return appPath;
				}
			}
			catch (Exception e)
			{
				_logger.LogError(e,"Error determining BnWinPath from Bnwinlocal.ini!");
			}
			
			_logger.LogError("BnWinPath could not be read from Bnwinlocal.ini!");
			return null;

		}


		private string GetAppPathUnc()
		{
			_logger.LogTrace($"{nameof(BnwinLocalIniReader)}.{nameof(GetAppPathUnc)}");
			// AppPathsUNC holds entries separated by ';', each written as uncPath|applicationPath;
			// for "A|B;C|D" with AppPath equal to C in any case, the result is D.
			var concatenatedPaths = GetValue("UNC", "AppPathsUNC", null);
			var pathParts = concatenatedPaths.Split(';');

			var appPath = GetAppPath();
			_logger.LogTrace("startup.appPath is '" + appPath + "'");
			foreach (var part in pathParts)
			{
				// This skips empty pieces, such as the one after a trailing ';'.
				if (string.IsNullOrEmpty(part))
				{
					continue;
				}
				var partParts = part.Split('|');
				var uncPath = partParts[0];
				// An entry without '|' yields a null applicationPath, which is returned as-is on a
				// match.
				var applicationPath = partParts.Length > 1 ? partParts[1] : null;

				_logger.LogDebug($"Checking configured startup.appath '{appPath}' with unc configuratiuon [appPath: '{applicationPath}'  unc:'{uncPath}'] from BnwinLocalini");

				if (string.Equals(uncPath, appPath, StringComparison.CurrentCultureIgnoreCase))
					return applicationPath;
				// Warning versus error depends on how many entries the value has, not on this
				// entry; one line is logged for every non-matching entry.
				if(pathParts.Length > 1)
					_logger.LogWarning("Uncpaths does'nt Match! serviceconfiguration:'" + appPath + "' vs BnwinLocal.ini entry:'" + applicationPath + "'");
				else
					_logger.LogError("Uncpaths does'nt Match! serviceconfiguration:'" + appPath + "' vs BnwinLocal.ini entry:'" + applicationPath + "'. Please edit the service configuration!");
			}
			return null;
		}

		private string GetAppPath()
		{
			_logger.LogTrace($"{nameof(BnwinLocalIniReader)}.{nameof(GetAppPath)}");
			string appPathFromBnwinlocalIni;
			try
			{
				appPathFromBnwinlocalIni = GetValue("StartUp", "AppPath", null);
				// With IsSolteria set, the Angebot subfolder is appended unless AppPath already
				// ends in it.
				if (IsSolteria && !appPathFromBnwinlocalIni.EndsWith(@"Angebot\"))
					appPathFromBnwinlocalIni = Path.Combine(appPathFromBnwinlocalIni, @"Angebot\");

				_logger.LogInfo("AppPath from Bnwinlocal.ini: '" + appPathFromBnwinlocalIni + "'");

				return appPathFromBnwinlocalIni;
			}
			catch (Exception e)
			{
				// Errors are logged and turned into a null return, which callers treat as no path.
				_logger.LogError(e, "Error reading 'AppPath' from Bnwinlocal.ini!");
			}

			return null;
		}


		/// <summary>
		/// Releases nothing itself; the logger and NativeMethods are not disposed here.
		/// </summary>
		public override void Dispose()
		{
		}
	}
}
