/*
 * Holds and checks one account movement typed on screen. Each setter validates its value and
 * throws S_Excepcion with a Spanish message on bad input, leaving the stored value unchanged.
 * Required texts reject empty values and enforce maximum lengths. Optional fields go through Texto
 * or Numero, which turn an empty text into DBNull.Value. RutNominativo parses a written RUT,
 * checks it with Rut.Validar, and fills both the number and DVNominativo.
 */
using System;

namespace Banco {
    /// <summary>
    /// Holds one movement (cheque, deposit...) of an account as entered on screen. Optional values
    /// left empty are returned as DBNull, so they reach the procedure as NULL.
    /// </summary>
    public class Obj_Movimiento {
        private String numero_documento;
        private DateTime fecha_documento;
        private String clasificacion;
        private String tipo_documento;
        /// <summary>
        /// These fields start as DBNull.Value, so an optional field whose setter never ran also
        /// reads as no value.
        /// </summary>
        private Object nominativo = DBNull.Value;
        private Object rut = DBNull.Value;
        private Object dv = DBNull.Value;
        private String monto;
        private Boolean abono;
        private Object factura = DBNull.Value;
        private Object observacion = DBNull.Value;
        private Object cartola = DBNull.Value;
        private Boolean nulo;

        public String NumeroDocumento {
            get { return numero_documento; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El número de documento no puede estar vacío");
                if (value.Length > 50) throw new S_Excepcion("E", "El número de documento no puede tener más de 50 carácteres");
                numero_documento = value;
            }
        }

        public DateTime FechaDocumento {
            get { return fecha_documento; }
            // Only the day counts: the date is part of the movement's key.
            set { fecha_documento = value.Date; }
        }

        public String Clasificacion {
            get { return clasificacion; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "La clasificación no puede estar vacía");
                if (value.Length > 50) throw new S_Excepcion("E", "La clasificación no puede tener más de 50 carácteres");
                clasificacion = value;
            }
        }

        public String TipoDocumento {
            get { return tipo_documento; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El tipo de documento no puede estar vacío");
                if (value.Length > 30) throw new S_Excepcion("E", "El tipo de documento no puede tener más de 30 carácteres");
                tipo_documento = value;
            }
        }

        public Object Nominativo {
            get { return nominativo; }
            set { nominativo = Texto((String)value, 100, "El nominativo no puede tener más de 100 carácteres"); }
        }

        /// <summary>
        /// Takes the RUT as written, digits, hyphen and check digit, e.g. "12345678-5", and keeps
        /// the number here and the check digit in DVNominativo.
        /// </summary>
        public Object RutNominativo {
            get { return rut; }
            set {
                // Dots are removed first, so "12.345.678-5" is read as "12345678-5".
                String texto = ((String)value).Replace(".", "").Trim();
                if (texto.Equals("")) { rut = DBNull.Value; dv = DBNull.Value; return; }
                int guion = texto.IndexOf('-');
                // Without a hyphen, the last character is taken as the check digit: "123456785"
                // gives numero "12345678" and digito "5".
                String numero = guion < 0 ? texto.Substring(0, texto.Length - 1) : texto.Substring(0, guion);
                String digito = texto.Substring(guion < 0 ? texto.Length - 1 : guion + 1).ToUpper();
                Int32 num;
                // The RUT is rejected for more than 9 digits, a non-numeric or negative number, a
                // check digit that is not one character, or a failed modulo 11 check. For example,
                // "12345678-5" gives weighted sum 138, remainder 6, and 11 - 6 = 5, so it passes.
                // Leading zeros are dropped by the parse, so "012345678-5" is checked as
                // "123456785".
                if (numero.Length > 9 || !Int32.TryParse(numero, out num) || num < 0 || digito.Length != 1 || !Rut.Validar(num + digito))
                    throw new S_Excepcion("E", "El Rut del nominativo es incorrecto");
                // The number and check digit are replaced together, and only on success; a
                // rejected RUT keeps the previous pair.
                rut = num;
                dv = digito;
            }
        }

        /// <summary>
        /// This has no setter and is filled only through RutNominativo.
        /// </summary>
        public Object DVNominativo {
            get { return dv; }
        }

        public String Monto {
            get { return monto; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El monto no puede estar vacío");
                try {
                    // Int32.Parse rejects decimals, separators such as "1.000", and values above
                    // 2147483647, and all of these are reported as not numeric. A valid value is
                    // stored normalized, so "007" becomes "7".
                    Int32 num = Int32.Parse(value);
                    if (num <= 0) throw new S_Excepcion("E", "El monto debe ser mayor que cero");
                    monto = num.ToString();
                } catch (S_Excepcion) {
                    throw;
                } catch {
                    throw new S_Excepcion("E", "El monto debe ser numérico");
                }
            }
        }

        public Boolean Abono {
            get { return abono; }
            set { abono = value; }
        }

        public Object Factura {
            get { return factura; }
            set { factura = Numero((String)value, "La factura debe ser numérica"); }
        }

        public Object Observacion {
            get { return observacion; }
            set { observacion = Texto((String)value, 200, "La observación no puede tener más de 200 carácteres"); }
        }

        public Object Cartola {
            get { return cartola; }
            set {
                Object num = Numero((String)value, "La cartola debe ser numérica");
                // Numero returns an Int32. Cartola keeps it as text, so "0042" is stored as "42",
                // while Factura keeps the Int32 itself.
                cartola = num == DBNull.Value ? num : num.ToString();
            }
        }

        public Boolean Nulo {
            get { return nulo; }
            set { nulo = value; }
        }

        // An empty text is no value; otherwise at most largo characters.
        private static Object Texto(String texto, int largo, String mensaje) {
            // Length is checked before the empty test, and the text is kept as typed, without
            // trimming.
            if (texto.Length > largo) throw new S_Excepcion("E", mensaje);
            return texto.Equals("") ? DBNull.Value : (Object)texto;
        }

        // An empty text is no value; otherwise a whole number from 0 up.
        private static Object Numero(String texto, String mensaje) {
            if (texto.Equals("")) return DBNull.Value;
            Int32 num;
            // Zero is accepted here, unlike Monto, while "-3" or "3.5" throws with the given
            // message.
            if (!Int32.TryParse(texto, out num) || num < 0) throw new S_Excepcion("E", mensaje);
            return num;
        }
    }
}
