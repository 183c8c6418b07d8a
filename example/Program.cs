// Does the desktop client's part: creates KNmPrico as CreateObject("KNmPricoBD.KNmPrico") would,
// connects it, and makes one call for each line read from standard input.
// A line is: Call|argument|argument... (out parameters left out; items of an array split by ';').
using System;
using System.Linq;
using KNmPricoBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Carries OwnerData between AS_ calls. Each such call passes it by ref and prints what
        /// came back, so a value returned for one line is sent with the next; it starts as null.
        /// </summary>
        private static object g_OwnerData = null;

        public static void Main(string[] args)
        {
            KNmPrico oPrico = new KNmPrico();
            // args[0] and args[1] go to Set_Appserver as server and port. With fewer than two
            // arguments this throws IndexOutOfRangeException before any input is read, outside the
            // try below.
            oPrico.Set_Appserver(args[0], args[1]);
            string stLinea;
            while ((stLinea = Console.ReadLine()) != null)
            {
                // Blank or whitespace-only lines are skipped without being echoed.
                if (stLinea.Trim() == "")
                {
                    continue;
                }
                Console.WriteLine("> " + stLinea);
                try
                {
                    // The six empty texts let every case read a[1] to a[5] without an index error;
                    // "BuscarFechaServidor" becomes seven items, all but the first empty. A
                    // missing number still fails: "AS_RowRequest|ds|fila" leaves a[3] empty, so
                    // int.Parse throws FormatException, which is printed below.
                    Llamar(oPrico, stLinea.Split('|').Concat(Enumerable.Repeat("", 6)).ToArray());
                }
                catch (Exception ex)
                {
                    // A failed call is printed with its full exception type name, and the loop
                    // goes on to the next line.
                    Console.WriteLine("  " + ex.GetType().FullName + ": " + ex.Message);
                }
            }
            oPrico.Dispose();
        }

        // An array argument: its items, or the Null variant when empty.
        private static object Matriz(string pStValor)
        {
            // A text without ';' still gives a one-item array: "x" gives {"x"}, and "a;b" gives
            // {"a","b"}.
            return pStValor == "" ? (object)DBNull.Value : pStValor.Split(';').ToArray<object>();
        }

        // Any other object argument: its text, or the Null variant when empty.
        private static object Valor(string pStValor)
        {
            return pStValor == "" ? (object)DBNull.Value : pStValor;
        }

        /// <summary>
        /// Arrays print as their items joined by "; ", anything else through Convert.ToString, so a
        /// null value prints as empty text.
        /// </summary>
        private static void Mostrar(string pStNombre, object pValor)
        {
            object[] oMatriz = pValor as object[];
            Console.WriteLine("  " + pStNombre + " = " + (oMatriz == null ? Convert.ToString(pValor) : string.Join("; ", oMatriz)));
        }

        private static void Llamar(KNmPrico pPrico, string[] a)
        {
            object oDataOUT;
            string stError;
            int iCantidad;
            object oParams;
            // The call name must match a case exactly, letter case included; any other name
            // reaches the default.
            switch (a[0])
            {
                case "Set_Appserver":
                    pPrico.Set_Appserver(a[1], a[2]);
                    break;
                case "ProgramLogin":
                    Mostrar("return", pPrico.ProgramLogin(Matriz(a[1]), out oDataOUT, out stError));
                    Mostrar("p_data_out", oDataOUT);
                    Mostrar("p_txtError", stError);
                    break;
                case "Generic":
                    Mostrar("return", pPrico.Generic(Matriz(a[1]), out oDataOUT));
                    Mostrar("pDataOUT", oDataOUT);
                    break;
                case "BuscarFechaServidor":
                    Mostrar("return", pPrico.BuscarFechaServidor());
                    break;
                case "ActualizarSalidas":
                    pPrico.ActualizarSalidas(a[1]);
                    break;
                case "BuscarPathProgramaArreglo":
                    pPrico.BuscarPathProgramaArreglo(Matriz(a[1]), a[2], a[3], a[4], out oDataOUT);
                    Mostrar("pDataOUT", oDataOUT);
                    break;
                case "GenerarRMT":
                    Mostrar("return", pPrico.GenerarRMT(Matriz(a[1])));
                    break;
                case "AsignaEmpresa":
                    pPrico.AsignaEmpresa(Matriz(a[1]));
                    break;
                case "EjecutarSQL":
                    Mostrar("return", pPrico.EjecutarSQL(Matriz(a[1]), out oDataOUT, out stError));
                    Mostrar("pDataOUT", oDataOUT);
                    Mostrar("pStError", stError);
                    break;
                case "AS_ApplyUpdates":
                    Mostrar("return", pPrico.AS_ApplyUpdates(a[1], Valor(a[2]), int.Parse(a[3]), out iCantidad, ref g_OwnerData));
                    Mostrar("ErrorCount", iCantidad);
                    Mostrar("OwnerData", g_OwnerData);
                    break;
                case "AS_GetRecords":
                    // Params goes as an array only when the text holds ';'. "7;8" gives {"7","8"},
                    // "7" goes as the text "7", and an empty field goes as DBNull, so a one-item
                    // array can't be sent from here.
                    oParams = a[5].Contains(";") ? Matriz(a[5]) : Valor(a[5]);
                    // a[2] is Count and a[3] is Options, both parsed. a[4] goes as CommandText
                    // unchanged, so an empty field sends "" rather than the Null variant.
                    Mostrar("return", pPrico.AS_GetRecords(a[1], int.Parse(a[2]), out iCantidad, int.Parse(a[3]), a[4], ref oParams, ref g_OwnerData));
                    Mostrar("RecsOut", iCantidad);
                    Mostrar("Params", oParams);
                    Mostrar("OwnerData", g_OwnerData);
                    break;
                case "AS_DataRequest":
                    Mostrar("return", pPrico.AS_DataRequest(a[1], Matriz(a[2])));
                    break;
                case "AS_GetProviderNames":
                    Mostrar("return", pPrico.AS_GetProviderNames());
                    break;
                case "AS_GetParams":
                    Mostrar("return", pPrico.AS_GetParams(a[1], ref g_OwnerData));
                    Mostrar("OwnerData", g_OwnerData);
                    break;
                case "AS_RowRequest":
                    Mostrar("return", pPrico.AS_RowRequest(a[1], Valor(a[2]), int.Parse(a[3]), ref g_OwnerData));
                    Mostrar("OwnerData", g_OwnerData);
                    break;
                case "AS_Execute":
                    // Params is sent as text or DBNull, never split, and is printed afterwards
                    // because the call passes it by ref.
                    oParams = Valor(a[3]);
                    pPrico.AS_Execute(a[1], a[2], ref oParams, ref g_OwnerData);
                    Mostrar("Params", oParams);
                    Mostrar("OwnerData", g_OwnerData);
                    break;
                default:
                    Console.WriteLine("  llamada desconocida: " + a[0]);
                    break;
            }
        }
    }
}
