// Does what a COM client does: Example.exe host port user password
using System;
using System.Text;
using KNmIccosBD;

class Example
{
    /// <summary>
    /// Reads args[0] to args[3] without checks, so fewer than four arguments end in an
    /// IndexOutOfRangeException.
    /// </summary>
    static void Main(string[] args)
    {
        KNmIccos server = new KNmIccos();
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int res = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        // A zero result alone is not success: with the server unreachable ProgramLogin still
        // returns 0 but fills error, so both are checked.
        bool accepted = res == 0 && error == "";
        Console.WriteLine("ProgramLogin: " + res + " " + (accepted ? "accepted as " + ((object[])dataOut)[0] : error));
        if (accepted)
        {
            server.AsignaEmpresa(new object[] { "01" });
            res = server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + res + " " + string.Join(" | ", (object[])dataOut));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            int errors;
            object owner = null;
            server.AS_ApplyUpdates("dspEmpleados", Encoding.ASCII.GetBytes("packet"), 0, out errors, ref owner);
            Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
            int recs;
            object parameters = DBNull.Value;
            byte[] packet = (byte[])server.AS_GetRecords("dspEmpleados", -1, out recs, 0, "", ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + Encoding.ASCII.GetString(packet));
        }
        server.Dispose();
    }
}
