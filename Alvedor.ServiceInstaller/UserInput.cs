/*
 * Builds a fixed-size modal dialog in code for one ConfigurationEntry. The entry's property name
 * is the title and the label, with " (optional)" added for optional entries, and the text box
 * starts with the initial value. OK and Abbrechen each set a DialogResult, and Enter and Escape
 * press them through AcceptButton and CancelButton, so a caller of ShowDialog learns which one
 * closed it. Value reads the box live, so it still holds the typed text after a cancel.
 */
using System.Drawing;
using System.Windows.Forms;
using Alvedor.ServiceInstaller.ServiceConfiguration;

namespace Alvedor.ServiceInstaller
{
    /// <summary>
    /// Asks the value of one configuration entry, its name and initial value shown.
    /// </summary>
    public class UserInput : Form
    {
        private readonly TextBox _tbValue;

        public string Value => _tbValue.Text;

        public UserInput(ConfigurationEntry configurationEntry)
        {
            Text = configurationEntry.ConfigPropertyName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 95);

            var label = new Label { Text = configurationEntry.ConfigPropertyName + (configurationEntry.Optional ? " (optional)" : ""), Location = new Point(12, 9), Size = new Size(396, 14) };
            _tbValue = new TextBox { Name = "TbValue", Text = configurationEntry.InitialValue, Location = new Point(15, 28), Size = new Size(393, 20) };
            var ok = new Button { Name = "BtnOk", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 60), Size = new Size(75, 23) };
            var cancel = new Button { Name = "BtnCancel", Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(333, 60), Size = new Size(75, 23) };

            Controls.AddRange(new Control[] { label, _tbValue, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
