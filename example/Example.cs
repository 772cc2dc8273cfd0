// Plays the desktop client that calls KNmRrcsw: Example.exe <host> <port> <user> <password>
using System;
using KNmRrcswBD;

/// <summary>
/// Runs against a server given on the command line, so all four arguments are required. Any fewer
/// makes the argument reads throw before anything is sent.
/// </summary>
class Example
{
    static void Main(string[] args)
    {
        var proxy = new KNmRrcsw();
        proxy.Set_Appserver(args[0], args[1]);
        object output;
        string error;
        // The user and password go in one object array. Only a result of 0 leads on to the calls
        // below.
        int result = proxy.ProgramLogin(new object[] { args[2], args[3] }, out output, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + error);
        if (result == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
            proxy.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: 01");
            // Both are passed by ref, so the proxy may replace their values during each call.
            object owner = null, parameters = DBNull.Value;
            int count;
            foreach (string row in new[] { "1;Ana", "2;Luis" })
                Console.WriteLine("AS_ApplyUpdates: " + proxy.AS_ApplyUpdates("clientes", row, 0, out count, ref owner).GetType().Name + ", errors " + count);
            Console.WriteLine("AS_GetProviderNames: " + proxy.AS_GetProviderNames());
            // A count of -1 asks for every row of the provider rather than a fixed number.
            Console.WriteLine("AS_GetRecords: " + proxy.AS_GetRecords("clientes", -1, out count, 0, null, ref parameters, ref owner) + " (" + count + " rows)");
            // The statement comes first, followed by its positional values for the ? marks.
            result = proxy.EjecutarSQL(new object[] { "UPDATE clientes SET nombre = ? WHERE id = ?", "Ana", 1 }, out output, out error);
            Console.WriteLine("EjecutarSQL: " + result + " " + string.Join(", ", (object[])output) + error);
        }
        // Closes the channel, so further calls on this proxy fail.
        proxy.Dispose();
    }
}
