// Stand-in for the application server that KNmSapmc calls; the real one is a whole host program
// and is not rebuilt. It serves ServiceReference.IKNmSapmcWCF over net.tcp, one instance per
// session, from one in-memory SQLite database where a provider is a table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KNmSapmcBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmSapmcServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmSapmcService : IKNmSapmcWCF
    {
        private static readonly SqliteConnection Db = OpenDatabase();

        private string user;
        private string empresa;
        private string salidas;

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("KNmSapmcServer listening on net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmSapmcService));
            host.AddServiceEndpoint(typeof(IKNmSapmcWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            return db;
        }

        /// <summary>
        /// Prints the call, refuses it before a login, and holds the database until disposed.
        /// </summary>
        private IDisposable Serve(string call)
        {
            Console.WriteLine((user ?? "-") + ": " + call);
            if (user == null)
                throw new FaultException(call + " refused: this session has not logged in");
            Monitor.Enter(Db);
            return new DatabaseHold();
        }

        private sealed class DatabaseHold : IDisposable
        {
            public void Dispose() { Monitor.Exit(Db); }
        }

        private static SqliteCommand Command(string sql, IEnumerable<object> values)
        {
            SqliteCommand command = new SqliteCommand(sql, Db);
            foreach (object value in values ?? new object[0])
                command.Parameters.Add(new SqliteParameter { Value = value });
            return command;
        }

        /// <summary>
        /// At most count rows (-1: all) of the query, each its fields joined by a tab.
        /// </summary>
        private static List<object> Rows(SqliteDataReader reader, int count)
        {
            List<object> rows = new List<object>();
            using (reader)
                while ((count < 0 || rows.Count < count) && reader.Read())
                    rows.Add(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
            return rows;
        }

        private static string Quote(object name)
        {
            return "\"" + name.ToString().Replace("\"", "\"\"") + "\"";
        }

        private static List<object> Columns(string provider)
        {
            List<object> columns = Rows(Command("select name from pragma_table_info(?)", new object[] { provider }).ExecuteReader(), -1);
            if (columns.Count == 0)
                throw new FaultException("Provider " + provider + " is no table");
            return columns;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + pDataIN[0]);
            pDataOUT = null;
            pStError = "";
            if (Convert.ToString(pDataIN[0]) == "")
            {
                pStError = "Login refused: the user is empty";
                return 1;
            }
            user = pDataIN[0].ToString();
            pDataOUT = new object[] { user };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            using (Serve("EjecutarSQL " + pDataIN[0]))
            {
                pDataOUT = null;
                pStError = "";
                try
                {
                    SqliteDataReader reader = Command((string)pDataIN[0], pDataIN.Skip(1)).ExecuteReader();
                    pDataOUT = reader.FieldCount == 0 ? new object[] { reader.RecordsAffected } : Rows(reader, -1).ToArray();
                    return 0;
                }
                catch (SqliteException e)
                {
                    pStError = e.Message;
                    return 1;
                }
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            using (Serve("AS_GetRecords " + ProviderName))
            {
                Columns(ProviderName);
                SqliteCommand command = CommandText == "" ? Command("select * from " + Quote(ProviderName), null) : Command(CommandText, Params);
                List<object> rows = Rows(command.ExecuteReader(), Count);
                RecsOut = rows.Count;
                return string.Join("\n", rows);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            using (Serve("AS_ApplyUpdates " + ProviderName))
            {
                Columns(ProviderName);
                List<string> errors = new List<string>();
                foreach (string line in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] values = line.Split('\t');
                    try
                    {
                        Command("insert into " + Quote(ProviderName) + " values (" + string.Join(", ", values.Select(v => "?")) + ")", values).ExecuteNonQuery();
                    }
                    catch (SqliteException e)
                    {
                        errors.Add(e.Message);
                    }
                }
                ErrorCount = errors.Count;
                return errors.Count == 0 ? null : string.Join("\n", errors);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            using (Serve("AS_Execute " + ProviderName))
            {
                Columns(ProviderName);
                Command(CommandText, Params == null ? null : new[] { Params }).ExecuteNonQuery();
            }
        }

        public object AS_GetProviderNames()
        {
            using (Serve("AS_GetProviderNames"))
                return string.Join(",", Rows(Command("select name from sqlite_master where type = 'table' order by name", null).ExecuteReader(), -1));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            using (Serve("AS_GetParams " + ProviderName))
                return string.Join("\t", Columns(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            using (Serve("AS_RowRequest " + ProviderName + " " + Row))
                return string.Join("\n", Rows(Command("select * from " + Quote(ProviderName) + " where " + Quote(Columns(ProviderName)[0]) + " = ?", new[] { Row }).ExecuteReader(), -1));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            using (Serve("AS_DataRequest " + ProviderName))
            {
                Columns(ProviderName);
                return string.Join("\t", Data);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            using (Serve("Generic " + string.Join("\t", pDataIN)))
            {
                pDataOUT = pDataIN;
                return pDataIN.Length;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            using (Serve("BuscarFechaServidor"))
                return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            using (Serve("ActualizarSalidas " + pStCodProg))
                salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            using (Serve("BuscarPathProgramaArreglo " + string.Join("\t", pArrPrograma)))
                pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            using (Serve("GenerarRMT " + string.Join("\t", pDataIN)))
                return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            using (Serve("AsignaEmpresa " + string.Join("\t", pDataIN)))
                empresa = string.Join("\t", pDataIN);
        }
    }
}
