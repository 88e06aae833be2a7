/*
 * Searches territory data through BD_Util.buscarTerritorio with up to three filter and value
 * pairs, and lists the comunas of the region picked in the drop-down. Filters and region codes are
 * loaded after InitializeComponent. Selecting the empty first region entry fires
 * SelectedIndexChanged, which fills the list for an empty region text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Regions and comunas: searched by up to three filters, and the comunas of a chosen region
    /// (or of all, with no region chosen).
    /// </summary>
    public class G_Territorio : Form
    {
        private ComboBox[] cmbFiltros = new ComboBox[3];
        private TextBox[] txtValores = new TextBox[3];
        private ComboBox cmbRegion;
        private ListBox lstComunas;
        private DataGridView dgvTerritorio;

        public G_Territorio()
        {
            InitializeComponent();
            object[] filtros = new BD_Util().getListaNombresFiltros().ToArray();
            foreach (ComboBox cmb in cmbFiltros)
            {
                cmb.Items.AddRange(filtros);
                cmb.SelectedIndex = 0;
            }
            cmbRegion.Items.Add("");
            cmbRegion.Items.AddRange(new BD_Util().getCodigosRegiones().ToArray());
            cmbRegion.SelectedIndex = 0;
        }

        private void InitializeComponent()
        {
            Text = "Territorio";
            ClientSize = new Size(830, 450);
            Control[] filtros = new Control[7];
            for (int i = 0; i < 3; i++)
            {
                filtros[2 * i] = cmbFiltros[i] = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
                filtros[2 * i + 1] = txtValores[i] = new TextBox { Width = 100 };
            }
            filtros[6] = G_Principal.Boton("Buscar", (s, e) => dgvTerritorio.DataSource = new BD_Util().buscarTerritorio(cmbFiltros[0].Text,
                txtValores[0].Text, cmbFiltros[1].Text, txtValores[1].Text, cmbFiltros[2].Text, txtValores[2].Text));
            G_Principal.Panel(this, 5, filtros);
            cmbRegion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
            cmbRegion.SelectedIndexChanged += (s, e) =>
            {
                lstComunas.Items.Clear();
                lstComunas.Items.AddRange(new BD_Util().getNombreComunas(cmbRegion.Text).ToArray());
            };
            G_Principal.Panel(this, 40, G_Principal.Etiqueta("Región"), cmbRegion);
            lstComunas = new ListBox { Location = new Point(5, 75), Size = new Size(200, 370), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            Controls.Add(lstComunas);
            dgvTerritorio = G_Principal.Grilla(this, 75, 370);
            dgvTerritorio.Left = 210;
            dgvTerritorio.Width = 615;
        }
    }
}
