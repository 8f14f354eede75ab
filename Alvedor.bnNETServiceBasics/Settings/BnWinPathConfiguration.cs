/*
 * Path setting read under the name BnWinPath unless renamed. Unlike company and user it is not
 * obligatory; BasicServiceSettings fills an empty value from Bnwinlocal.ini.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    public class BnWinPathConfiguration : NameableConfigSettingString, IBnWinPathConfigName
    {
        public BnWinPathConfiguration(IServiceBasicsLogger logger, string name = "BnWinPath") : base(logger, name, false)
        {
        }

        public string BnWinPathConfigName
        {
            get => Name;
            set => SetName(value);
        }
    }
}
