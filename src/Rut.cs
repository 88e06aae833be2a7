using System;

namespace Banco
{
    /// <summary>
    /// Chilean RUT check: the digits followed by their check digit, e.g. "12345678" + "5".
    /// </summary>
    public static class Rut
    {
        public static bool Validar(String rut)
        {
            if (rut == null || rut.Length < 2) return false;
            String numero = rut.Substring(0, rut.Length - 1);
            int suma = 0, factor = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                if (!Char.IsDigit(numero[i])) return false;
                suma += (numero[i] - '0') * factor;
                factor = factor == 7 ? 2 : factor + 1;
            }
            // Modulo 11: a remainder giving 11 is the digit 0, and 10 is K.
            int resto = 11 - suma % 11;
            String dv = resto == 11 ? "0" : resto == 10 ? "K" : resto.ToString();
            return dv.Equals(rut.Substring(rut.Length - 1).ToUpper());
        }
    }
}
