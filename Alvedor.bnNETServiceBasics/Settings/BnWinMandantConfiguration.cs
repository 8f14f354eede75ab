/*
 * Company setting read under the name BnWinMandant unless renamed through the constructor or
 * BnWinMandantConfigName. It is obligatory, so an empty value logs an error when read.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    public class BnWinMandantConfiguration : NameableConfigSettingString, IBnWinMandantConfigName
    {
        public BnWinMandantConfiguration(IServiceBasicsLogger logger, string name = "BnWinMandant") : base(logger, name, true)
        {
        }

        public string BnWinMandantConfigName
        {
            get => Name;
            set => SetName(value);
        }
    }
}
