using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Changes the account, the document number or the date of a movement.
    /// </summary>
    public class G_CambiarMovimiento : Form
    {
        private readonly Obj_Cuenta cuenta = new Obj_Cuenta();
        private readonly Obj_Movimiento movimiento = new Obj_Movimiento();
        private TextBox txtCuenta, txtDocumento;
        private DateTimePicker dtpFecha;

        public G_CambiarMovimiento(string numero_cuenta, string numero_documento, DateTime fecha_documento)
        {
            cuenta.Numero_Cuenta = numero_cuenta;
            movimiento.NumeroDocumento = numero_documento;
            movimiento.FechaDocumento = fecha_documento;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Text = "Cambiar movimiento " + movimiento.NumeroDocumento;
            ClientSize = new Size(620, 45);
            txtCuenta = new TextBox { Text = cuenta.Numero_Cuenta, Width = 120 };
            txtDocumento = new TextBox { Text = movimiento.NumeroDocumento, Width = 100 };
            dtpFecha = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110, Value = movimiento.FechaDocumento };
            G_Principal.Panel(this, 5, G_Principal.Etiqueta("Cuenta"), txtCuenta, G_Principal.Etiqueta("Documento"), txtDocumento,
                G_Principal.Etiqueta("Fecha"), dtpFecha, G_Principal.Boton("Cambiar", Cambiar));
        }

        private void Cambiar(object sender, EventArgs e)
        {
            try
            {
                Obj_Cuenta nueva_cuenta = new Obj_Cuenta();
                nueva_cuenta.Numero_Cuenta = txtCuenta.Text;
                Obj_Movimiento nuevo = new Obj_Movimiento();
                nuevo.NumeroDocumento = txtDocumento.Text;
                nuevo.FechaDocumento = dtpFecha.Value;
                new BD_Movimiento().cambiarMovimiento(cuenta, movimiento, nueva_cuenta, nuevo);
                Close();
            }
            catch (S_Excepcion) { }
        }
    }
}
