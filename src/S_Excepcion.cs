using System;
using System.Windows.Forms;

namespace Banco
{
	public class S_Excepcion : Exception
	{
		public S_Excepcion(string tipo, string mensaje)
		{
			this.Mensaje(tipo, mensaje, "");
		}
		public S_Excepcion(string tipo, string mensaje, string titulo)
		{
			this.Mensaje(tipo, mensaje, titulo);
		}
		public S_Excepcion()
		{
		}
		private void Mensaje(string tipo, string mensaje, string titulo)
		{
			// A null tipo throws NullReferenceException here, inside the constructor.
			if (tipo.Equals("E"))
			{
				if (titulo == null || titulo.Equals(""))
				{
					titulo = "Error";
				}
				MessageBox.Show(mensaje, titulo, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else if (tipo.Equals("I"))
			{
				if (titulo == null || titulo.Equals(""))
				{
					titulo = "Información";
				}
				MessageBox.Show(mensaje, titulo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else if (tipo.Equals("A"))
			{
				if (titulo == null || titulo.Equals(""))
				{
					titulo = "Advertencia";
				}
				MessageBox.Show(mensaje, titulo, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		public DialogResult Pregunta(string mensaje, string titulo)
		{
			if (titulo == null || titulo.Equals(""))
			{
				titulo = "Pregunta";
			}
			return MessageBox.Show(mensaje, titulo, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
		}
	}
}
