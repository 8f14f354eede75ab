/*
 * Reads single values from bnContrl.ini in the folder given by the BnWinPath setting, passing the
 * lookup and a caller-supplied default to NativeMethods.GetIniValue.
 */
using System.IO;
using Alvedor.bnNETServiceBasics.Settings.Contracts;


namespace Alvedor.bnNETServiceBasics.IniReader
{
	public class BnControlIniReader
	{
		private readonly NativeMethods _nativeMethods;
		private readonly IBasicServiceSettings _basicServiceSettings;

		private const string BnControlIni                  = "bnContrl.ini";

		public BnControlIniReader(NativeMethods nativeMethods, IBasicServiceSettings basicServiceSettings)
		{
			_nativeMethods = nativeMethods;
			_basicServiceSettings = basicServiceSettings;
		}

		public string GetValue(string sektion, string key, string standardwert)
		{
			return _nativeMethods.GetIniValue(sektion, key, standardwert, System.IO.Path.Combine(_basicServiceSettings.BnWinPath.Value, BnControlIni));
		}


	}
}
