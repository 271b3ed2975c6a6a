using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmSapmcBD;

// A Midas host's part: creates KNmSapmc by its ProgId and calls it only through IAppServerProxy
// and Midas.IAppServer.
// Usage: Example HOST PORT USER PASSWORD PROVIDER [SQL...]
class Program
{
    static int Main(string[] args)
    {
        // There is no COM here: the ProgId is looked up among the library's classes.
        object server = Activator.CreateInstance(typeof(IAppServerProxy).Assembly.GetTypes()
            .First(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == "KNmSapmcBD.KNmSapmc")));
        IAppServerProxy proxy = (IAppServerProxy)server;
        Midas.IAppServer appServer = (Midas.IAppServer)server;

        proxy.Set_Appserver(args[0], args[1]);
        object login;
        string error;
        if (proxy.ProgramLogin(new object[] { args[2], args[3] }, out login, out error) != 0)
        {
            Console.WriteLine("Login refused: " + error);
            return 1;
        }
        Console.WriteLine("Logged in as " + ((object[])login)[0]);

        foreach (string sql in args.Skip(5))
        {
            object result;
            int code = proxy.EjecutarSQL(new object[] { sql }, out result, out error);
            Console.WriteLine(sql + " -> " + (code == 0 ? string.Join(" | ", (object[])result) : error));
        }
        Console.WriteLine("Providers: " + appServer.AS_GetProviderNames());
        int recsOut;
        object parameters = DBNull.Value, ownerData = null;
        object records = appServer.AS_GetRecords(args[4], -1, out recsOut, 0, "", ref parameters, ref ownerData);
        Console.WriteLine(recsOut + " records of " + args[4] + ":\n" + records);
        Console.WriteLine("Server date: " + proxy.BuscarFechaServidor());
        ((IDisposable)server).Dispose();
        return 0;
    }
}
