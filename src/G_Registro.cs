/*
 * Searches the audit log in two ways through BD_Util.getRegistro. The first Buscar passes one
 * text, and the second passes three column and value pairs, the date column name and a from and to
 * range written as dd-MM-yyyy. The column lists are filled after the controls are built, from the
 * column names of getRegistro.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// The audit log: a text searched in every column, or values searched in up to three chosen
    /// columns, with an optional range of dates.
    /// </summary>
    public class G_Registro : Form
    {
        private const string FECHA = "Fecha Registro";
        private TextBox txtTexto;
        private ComboBox[] cmbColumnas = new ComboBox[3];
        private TextBox[] txtValores = new TextBox[3];
        private CheckBox chkFechas;
        private DateTimePicker dtpDesde, dtpHasta;
        private DataGridView dgvRegistro;

        public G_Registro()
        {
            InitializeComponent();
            object[] columnas = new BD_Util().getNombreColumnas("getRegistro").ToArray();
            foreach (ComboBox cmb in cmbColumnas)
            {
                cmb.Items.AddRange(columnas);
                // With no column names returned, a list keeps no selection and its Text is empty,
                // so an empty column name is sent.
                if (cmb.Items.Count > 0) cmb.SelectedIndex = 0;
            }
        }

        private void InitializeComponent()
        {
            Text = "Registro";
            ClientSize = new Size(900, 500);
            txtTexto = new TextBox { Width = 200 };
            G_Principal.Panel(this, 5, G_Principal.Etiqueta("Texto"), txtTexto,
                G_Principal.Boton("Buscar", (s, e) => dgvRegistro.DataSource = new BD_Util().getRegistro(txtTexto.Text)));
            Control[] filtros = new Control[6];
            for (int i = 0; i < 3; i++)
            {
                filtros[2 * i] = cmbColumnas[i] = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
                filtros[2 * i + 1] = txtValores[i] = new TextBox { Width = 120 };
            }
            G_Principal.Panel(this, 40, filtros);
            chkFechas = new CheckBox { Text = "Entre fechas", AutoSize = true };
            dtpDesde = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
            dtpHasta = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
            G_Principal.Panel(this, 75, chkFechas, dtpDesde, dtpHasta, G_Principal.Boton("Buscar por columnas", (s, e) => Buscar()));
            dgvRegistro = G_Principal.Grilla(this, 110, 385);
        }

        private void Buscar()
        {
            // The date column name is sent only when the box is checked, otherwise an empty
            // string, but both dates are always passed.
            dgvRegistro.DataSource = new BD_Util().getRegistro(cmbColumnas[0].Text, txtValores[0].Text, cmbColumnas[1].Text, txtValores[1].Text,
                cmbColumnas[2].Text, txtValores[2].Text, chkFechas.Checked ? FECHA : "",
                dtpDesde.Value.ToString("dd-MM-yyyy"), dtpHasta.Value.ToString("dd-MM-yyyy"));
        }
    }
}
