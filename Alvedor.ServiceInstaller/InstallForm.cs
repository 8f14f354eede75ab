/*
 * A Windows Forms dialog that installs a Windows service from an installation package. When the
 * form is shown it reads the service configuration and sets up the BnWin path box, and that box's
 * TextChanged check decides whether Install can be clicked. Clicking Install reads the
 * configuration again and unpacks the package. It then edits the packaged config file through a
 * JSON or exe.config helper, prompting for the mandant and any wizard entries. Finally it replaces
 * any existing service and its files, installs the service, and starts the configured post-install
 * processes before closing the form.
 */
using Alvedor.ServiceInstaller.ServiceConfiguration;
using ALVEDOR.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Alvedor.ServiceInstaller
{
    public partial class InstallForm : Form
    {


        private readonly NLogBasedLogger _logger = new NLogBasedLogger("Alvedor.ServiceInstaller");
        private ServiceConfiguration.ServiceConfiguration _serviceConfiguration;
        /// <summary>
        /// These two entries are looked up in InstallForm_Shown from the first configuration read,
        /// and the re-read in Install does not replace them. The mandant entry is only looked up
        /// when a BnWin path entry exists.
        /// </summary>
        private ConfigurationEntry _bnWinPathConfiguration;
        private ConfigurationEntry _executingMandantConfiguration;

        /// <summary>
        /// Install stays disabled until InstallForm_Shown or the path check enables it. The
        /// credential boxes stay disabled until the special-user checkbox is ticked.
        /// </summary>
        public InstallForm()
        {
            InitializeComponent();
            BtnInstall.Enabled = false;
            TbUsername.Enabled = false;
            TbPassword.Enabled = false;
        }

        private void BtnInstall_Click(object sender, EventArgs e)
        {
            bool success = false;
            try
            {
                // Disabling the button keeps a second click from starting an overlapping install
                // while dialogs are open.
                BtnInstall.Enabled = false;
                success = Install();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Installieren");
                MessageBox.Show("Fehler beim Installieren: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // This runs on success, on a false result and on an exception, so the button is
                // usable again for another attempt.
                BtnInstall.Enabled = true;
            }

            // A false result means a cancel or a failure that Install has already reported. The
            // form stays open and no post-install processes start.
            if (!success)
                return;

            try
            {
                // The form closes only if every post-install start succeeds. If one start throws,
                // the later ones are skipped and the form stays open.
                RunPostInstallBatchedStarts();
                Close();
            }
            catch (Exception exception)
            {
                _logger.LogError( exception,"Fehler beim starten eines Programms nach der Installation");
                MessageBox.Show("Fehler beim starten eines Programms nach der Installation: " + exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts each configured post-install program without waiting for it. A file that doesn't
        /// exist is logged as a warning and skipped, and a failing start throws to
        /// BtnInstall_Click.
        /// </summary>
        void RunPostInstallBatchedStarts()
        {
            if (_serviceConfiguration.PostInstallBatchedProcessStartInfos == null)
                return;


            foreach (var batchedProcessStartInfo in _serviceConfiguration.PostInstallBatchedProcessStartInfos)
            {
                if (!File.Exists(batchedProcessStartInfo.FileName))
                {
                    _logger.LogWarning("[Post Install Batched Start]: '" +batchedProcessStartInfo.FileName + "' not found!");
                    continue;
                }

                _logger.LogInfo("[Post Install Batched Start]: Starte '" + batchedProcessStartInfo.FileName + "' mit Arguments: '" + batchedProcessStartInfo.Arguments + "'");

                using Process p = new Process()
                {
                    StartInfo = new ProcessStartInfo(batchedProcessStartInfo.FileName, batchedProcessStartInfo.Arguments)
                };
                // The using declaration disposes the Process object at the end of each iteration.
                // Disposing releases the handle but does not stop the started program.
                p.Start();
            }
        }

        /// <summary>
        /// Returns true only when the service was installed. A false result follows a package read
        /// error, a cancelled prompt or a failed service install, and each is shown to the user
        /// first. Exceptions from removing, copying or mandant lookups go to BtnInstall_Click.
        /// </summary>
        private bool Install()
        {
            // Each try starts from the file, because HandleMandantDependentConfig appends the tenant
            // suffix to the name entries in place.
            _serviceConfiguration = new ServiceConfigurationHelper().Read();
            // The files helper is disposed at the end of this block, before the completion message
            // is shown.
            using (var filesHelper = new ServiceFilesHelper(_logger, _serviceConfiguration.ServiceExeFileName))
            {
                try
                {
                    filesHelper.DetectInstallationSourcePackage();
                    filesHelper.UnzipFilesToTempDir();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Fehler beim Lesen des Installationspakets");
                    MessageBox.Show("Fehler: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The package's config file decides the helper type: appsettings JSON for .NET
                // Core, exe.config otherwise.
                bool isDotNetCore = new dotnetHelper().IsDotNetCoreApp(filesHelper.ConfigFilePath);

                IConfigurationHelper configurationHelper = null;
                if (isDotNetCore)
                {
                    configurationHelper = new AppsettingsJsonHelper(filesHelper.ConfigFilePath);
                }
                else
                {
                    configurationHelper = new ExeConfigHelper(filesHelper.ConfigFilePath);
                }

                string servicePath = filesHelper.ServiceRootPath;
                string mandant = string.Empty;
                // The path written here has passed the TextChanged check, because Install can't be
                // clicked otherwise.
                if (_bnWinPathConfiguration != null)
                    configurationHelper.SetAppSettingsEntry(_bnWinPathConfiguration, TbPathToBnwin.Text);

                // A true result means the mandant prompt was cancelled. On success, mandant and
                // servicePath may now carry the mandant suffix.
                if (HandleMandantDependentConfig(configurationHelper, ref mandant, ref servicePath))
                    {
                        return false;
                    }


                // Prompts only for entries marked for the wizard. The BnWin path and mandant
                // entries are skipped because they were already written above. Cancelling any
                // prompt aborts the whole install.
                foreach (ConfigurationEntry configurationEntry in _serviceConfiguration.ConfigurationEntries)
                {
                    if (!configurationEntry.WizzardIteration)
                        continue;

                    if (configurationEntry.Type == typeof(BnWinPathConfiguration))
                        continue;

                    if (configurationEntry.Type == typeof(ExecutingMandantConfiguration))
                        continue;

                    UserInput userInput = new UserInput(configurationEntry);
                    DialogResult dialogResult = userInput.ShowDialog(this);
                    if (dialogResult == DialogResult.OK)
                    {
                        configurationHelper.SetAppSettingsEntry(configurationEntry, userInput.Value);
                    }
                    else
                    {
                        MessageBox.Show("Abbruch", Text, MessageBoxButtons.OK,MessageBoxIcon.Information);
                        return false;
                    }
                }

                // Every return above leaves the edited settings unsaved. Saving happens before the
                // existing service and files are removed.
                configurationHelper.Save();

                // servicePath ends in "_" plus the mandant when one was entered, so each mandant
                // gets its own folder.
                var installer = new Installer(filesHelper, servicePath, _logger, isDotNetCore, mandant, _serviceConfiguration);
                installer.RemoveExistingService();
                installer.RemoveExistingFiles();
                installer.CopyFiles();
                try
                {
                    // Username and password are passed only when the special-user box is ticked.
                    // Otherwise the two-argument overload is used.
                    if (CbSpecialUser.Checked)
                        installer.InstallService(CbStartAfterInstall.Checked, TbUsername.Text, TbPassword.Text);
                    else
                        installer.InstallService(CbStartAfterInstall.Checked);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Fehler beim Installieren des Services");
                    MessageBox.Show("Installation fehlgeschlagen: " + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }


                
            }

            MessageBox.Show("Installation abgeschlossen.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

            return true;
        }

        /// <summary>
        /// Fills empty initial values for display name, description and service name from the
        /// config file. First throws if any of the three entries is missing. Returns true only when
        /// the mandant prompt is cancelled.
        /// </summary>
        bool HandleMandantDependentConfig(IConfigurationHelper configurationHelper, ref string mandant, ref string servicePath)
        {

            var serviceDisplayName = _serviceConfiguration.ConfigurationEntries.First(x => x.Type == typeof(ServiceDisplayName));
            if (string.IsNullOrEmpty(serviceDisplayName.InitialValue))
                serviceDisplayName.InitialValue = configurationHelper.ReadAppSettingsEntry(serviceDisplayName).ToString();

            var serviceDescription = _serviceConfiguration.ConfigurationEntries.First(x => x.Type == typeof(ServiceDescription));
            if (string.IsNullOrEmpty(serviceDescription.InitialValue))
                serviceDescription.InitialValue = configurationHelper.ReadAppSettingsEntry(serviceDescription).ToString();

            var serviceName = _serviceConfiguration.ConfigurationEntries.First(x => x.Type == typeof(ServiceName));
            if (string.IsNullOrEmpty(serviceName.InitialValue))
                serviceName.InitialValue = configurationHelper.ReadAppSettingsEntry(serviceName).ToString();

            // No mandant entry means no prompt and no suffixes, and the method returns false.
            if (_executingMandantConfiguration != null)
            {
                UserInput userInputMandant = new UserInput(_executingMandantConfiguration);
                DialogResult dialogResultMandant = userInputMandant.ShowDialog(this);
                if (dialogResultMandant == DialogResult.OK)
                {
                    configurationHelper.SetAppSettingsEntry(_executingMandantConfiguration, userInputMandant.Value);
                    mandant = userInputMandant.Value;
                }
                else
                {
                    MessageBox.Show("Abbruch", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return true;
                }


                // An empty mandant is written to the config but adds no suffixes.
                if (string.IsNullOrEmpty(mandant))
                    return false;

                // With mandant "12", the service path and service name get "_12" appended, and the
                // display name and description get " (12)". Install re-reads the configuration, so
                // the suffix is not added twice on a retry.
                servicePath = servicePath + "_" + mandant;

                serviceDisplayName.InitialValue = serviceDisplayName.InitialValue + " (" + mandant + ")";
                configurationHelper.SetAppSettingsEntry(serviceDisplayName, serviceDisplayName.InitialValue);
                serviceDescription.InitialValue = serviceDescription.InitialValue + " (" + mandant + ")";
                configurationHelper.SetAppSettingsEntry(serviceDescription, serviceDescription.InitialValue);

                serviceName.InitialValue = serviceName.InitialValue + "_" + mandant;
                configurationHelper.SetAppSettingsEntry(serviceName, serviceName.InitialValue);
            }

            return false;
        }

        /// <summary>
        /// Keeps the credential boxes editable only while a special user is requested.
        /// </summary>
        private void CbSpecialUser_CheckedChanged(object sender, EventArgs e)
        {
            TbUsername.Enabled = CbSpecialUser.Checked;
            TbPassword.Enabled = CbSpecialUser.Checked;
        }

        /// <summary>
        /// Loads and checks the configuration before the form can be used. A missing configuration,
        /// an empty exe name or no entries ends the process with exit code -1.
        /// </summary>
        private void InstallForm_Shown(object sender, EventArgs e)
        {

            try
            {
                _serviceConfiguration = new ServiceConfigurationHelper().Read();
                if(_serviceConfiguration == null)
                    throw new InvalidDataException("Fehler beim Laden der Konfig");
                if (string.IsNullOrEmpty(_serviceConfiguration.ServiceExeFileName))
                    throw new InvalidDataException("Fehler beim Laden der Konfig, ServiceExeFileName ist leer.");

                if(_serviceConfiguration.ConfigurationEntries.Count<1)
                    throw new InvalidDataException("Fehler beim Laden der Konfig, ConfigurationEntries sind leer.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Die Konfigruation konnte nicht gelesen werden." + Environment.NewLine + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(-1);
            }

            // One flag drives both properties, so when the configuration disables starting the
            // service, the box is unchecked and can't be changed.
            CbStartAfterInstall.Enabled = CbStartAfterInstall.Checked = _serviceConfiguration.StartServiceAfterInstallation;
	        this.Text = "ALVEDOR " + Path.GetFileNameWithoutExtension(_serviceConfiguration.ServiceExeFileName) + " Installation";

            _bnWinPathConfiguration = _serviceConfiguration.ConfigurationEntries.FirstOrDefault(x => x.Type == typeof(BnWinPathConfiguration));
            if (_bnWinPathConfiguration == null)
            {
                TbPathToBnwin.Visible = false;
                LblPathToBnwin.Text = "Hinweis: Dienst benötigt keine lokale BnWin installation";
                // Without a BnWin entry, the path check never runs, so Install is enabled here.
                BtnInstall.Enabled = true;
            }
            else
            {
                _executingMandantConfiguration = _serviceConfiguration.ConfigurationEntries.FirstOrDefault(x => x.Type == typeof(ExecutingMandantConfiguration));
                var bnwinLocalIniReader = new BnwinLocalIniReader(_logger);
                string bnwinPath = bnwinLocalIniReader.ReadBnWinPathFromBnwinLocalini();
                // When this text differs from the empty box, TextChanged runs the path check,
                // which enables Install or keeps it disabled.
                TbPathToBnwin.Text = bnwinPath;
            }

        }

        /// <summary>
        /// Worked cases: a required entry with an empty box fails Directory.Exists("") and shows
        /// the "existiert nicht" message. An optional entry with an empty box falls through to the
        /// last branch and enables Install. An existing folder without bncontrl.ini takes the
        /// second branch.
        /// </summary>
        private void TbPathToBnwin_TextChanged(object sender, EventArgs e)
        {
            // An optional path may stay empty; a path that is given must exist and hold bncontrl.ini.
            if((!_bnWinPathConfiguration.Optional || !string.IsNullOrEmpty(TbPathToBnwin.Text))
                && (!Directory.Exists(TbPathToBnwin.Text)))
            {
                TbPathToBnwin.BackColor = System.Drawing.Color.NavajoWhite;
                BtnInstall.Enabled = false;
                lblBnWinError.Visible = true;
                lblBnWinError.Text = "Der Pfad " + TbPathToBnwin.Text + " existiert nicht.";
            }
            else if (!string.IsNullOrEmpty(TbPathToBnwin.Text) && !File.Exists(Path.Combine(TbPathToBnwin.Text, "bncontrl.ini")))
            {
                // In this branch the box keeps its current background colour, and only the label
                // and button change.
                BtnInstall.Enabled = false;
                lblBnWinError.Visible = true;
                lblBnWinError.Text = "Die Datei " + Path.Combine(TbPathToBnwin.Text, "bncontrl.ini") + " existiert nicht.";
            }
            else
            {
                TbPathToBnwin.BackColor = System.Drawing.Color.White;
                lblBnWinError.Visible = false;
                BtnInstall.Enabled = true;
            }
        }
    }
}
