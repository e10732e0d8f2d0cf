// Stand-in for the total-station SDK's components: the connection settings dialog and the unit formats.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Brimeto.Ssi.Components.Controls.Connection
{
    /// <summary>
    /// Asks for the connection type and its parameters; OK or Cancel closes it.
    /// </summary>
    public class ConnectionSettingsDialog : Form
    {
        private readonly TextBox _type = new TextBox { Text = "File", Location = new Point(110, 10), Width = 260 };
        private readonly TextBox _parameters = new TextBox { Location = new Point(110, 40), Width = 260 };

        public ConnectionSettingsDialog(ISensor sensor)
        {
            Text = "Connection settings";
            ClientSize = new Size(380, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(210, 75) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(295, 75) };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] {
                new Label { Text = "Connection type", Location = new Point(10, 13), AutoSize = true }, _type,
                new Label { Text = "Parameters", Location = new Point(10, 43), AutoSize = true }, _parameters,
                ok, cancel });
        }

        public string ConnectionType { get { return _type.Text; } }
        public string ConnectionParameters { get { return _parameters.Text; } set { _parameters.Text = value; } }
    }
}

namespace Brimeto.Ssi.Components.Core.Formats
{
    public static class Units
    {
        public static class Angles
        {
            /// <summary>Radians as degrees, minutes and seconds.</summary>
            public static string Format(double radians)
            {
                double seconds = Math.Round(Math.Abs(radians) * 180.0 / Math.PI * 3600.0, 1);
                int degrees = (int)(seconds / 3600.0);
                int minutes = (int)((seconds - degrees * 3600.0) / 60.0);
                seconds -= degrees * 3600.0 + minutes * 60.0;
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}°{2:00}'{3:00.0}\"", radians < 0 ? "-" : "", degrees, minutes, seconds);
            }
        }

        public static class Distances
        {
            /// <summary>Metres to the millimetre.</summary>
            public static string Format(double metres)
            {
                return metres.ToString("0.000", CultureInfo.InvariantCulture) + " m";
            }
        }
    }
}
