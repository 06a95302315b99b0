// Stand-in for Windows' certificate picker, which Mono lacks (its X509Certificate2UI throws
// NotImplementedException): a plain Windows Forms dialog with the member that Signer calls.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        /// <summary>
        /// selectionFlag is ignored in this stub, so at most one certificate comes back even for
        /// MultiSelection. Windows' picker lets the user pick several.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            using (Form dialog = new Form())
            {
                Label label = new Label { Text = message, Dock = DockStyle.Top };
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                foreach (X509Certificate2 certificate in certificates)
                {
                    list.Items.Add(certificate.Subject);
                }
                if (list.Items.Count > 0)
                {
                    list.SelectedIndex = 0;
                }

                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                dialog.Text = title;
                dialog.Controls.AddRange(new Control[] { list, label, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.ActiveControl = list;

                X509Certificate2Collection selected = new X509Certificate2Collection();
                if (dialog.ShowDialog() == DialogResult.OK && list.SelectedIndex >= 0)
                {
                    selected.Add(certificates[list.SelectedIndex]);
                }
                return selected;
            }
        }
    }
}
