/*
 * User setting read under the name BnWinBenutzer unless renamed. It is obligatory, so an empty
 * value logs an error when read; a new name applies at the next read.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    public class BnWinBenutzerConfiguration : NameableConfigSettingString, IBnWinBenutzerConfigName
    {
        public BnWinBenutzerConfiguration(IServiceBasicsLogger logger, string name = "BnWinBenutzer") : base(logger, name, true)
        {
        }

        public string BnWinBenutzerConfigName
        {
            get => Name;
            set => SetName(value);
        }
    }
}
