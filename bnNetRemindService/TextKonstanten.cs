namespace bnNetRemindService
{
    static class TextKonstanten
    {
        /// <summary>
        /// Used as the Quartz job group for all scheduled jobs. It matches the name passed to
        /// RegisterBasicAlvedorServiceInternals.
        /// </summary>
        public const string ProgramName = "AlvedorRemindService";
    }
}
