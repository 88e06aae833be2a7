/*
 * Holds one business-name record and checks each value as it is set, throwing S_Excepcion on bad
 * input. The numeric code, the rut and the DV value are stored normalized. Validar_Rut joins the
 * stored rut and DV and hands them to Rut.Validar, so it must be called after both are set.
 */
using System;

namespace Banco {
    public class Obj_RazonSocial {
        private String cod_razon;
        private String rut;
        private String dv;
        private String nombre;
        private String direccion;
        private Boolean vigente;

        public String Cod_Razon {
            get { return cod_razon; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El código de la razón social no puede estar vacío");
                try {
                    // Non-numeric text or values above 32767 fail parsing and get the general
                    // message. A value of "007" is stored as "7".
                    Int16 num = Int16.Parse(value);
                    if (num < 0) throw new S_Excepcion("E", "El código de la razón social no debe ser menor que cero");
                    cod_razon = num.ToString();
                } catch (S_Excepcion) {
                    throw;
                } catch {
                    throw new S_Excepcion("E", "El código de la razón social debe ser numérico y menor que 32767");
                }
            }
        }

        public String Rut_RazonSocial {
            get { return rut; }
            set {
                if (value.Equals(""))throw new S_Excepcion("E", "El rut no puede estar vacío.");
                // Nine characters keep any parsed value within Int32, so only bad text reaches the
                // general catch. A leading minus counts toward the nine and is then refused as
                // negative.
                if (value.Length > 9) throw new S_Excepcion("E", "El rut no puede tener más de 9 dígitos");
                try {
                    Int32 num = Int32.Parse(value);
                    if (num < 0) throw new S_Excepcion("E", "El rut no puede ser menor que cero");
                    rut = num.ToString();
                } catch (S_Excepcion) {
                    throw;
                } catch {
                    throw new S_Excepcion("E", "El rut debe ser numérico");
                }
            }
        }

        public String DV_RazonSocial {
            get { return dv; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El dígito verificador no debe estar vacío");
                if (value.Length > 1) throw new S_Excepcion("E", "El dígito verificador no puede tener más de 1 carácter");
                // Length is checked before Trim, so a lone space is stored as an empty string. A
                // lowercase letter is stored uppercased, so "k" becomes "K".
                dv = value.ToUpper().Trim();
            }
        }

        public String Nombre {
            get { return nombre; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El nombre de la razón social no puede estar vacío");
                if (value.Length > 100) throw new S_Excepcion("E", "El nombre de la razón social no puede tener más de 100 carácteres");
                nombre = value;
            }
        }

        public String Direccion {
            get { return direccion; }
            set {
                // Empty input stores the text "null", as Web does in Obj_Banco.
                if (value.Equals("")) direccion = "null";
                else {
                    if (value.Length > 100) throw new S_Excepcion("E", "La dirección de la razón social no puede tener más de 100 carácteres");
                    direccion = value;
                }
            }
        }

        public Boolean Vigente {
            get { return vigente; }
            set { vigente = value; }
        }

        public void Validar_Rut() {
            // With rut "12345678" and DV "5", the text passed is "123456785".
            if (!Rut.Validar(rut + dv)) throw new S_Excepcion("E", "El Rut del nominativo es incorrecto");
        }
    }
}
