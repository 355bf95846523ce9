// Stand-in for the application server behind IKSoCovacWCF; it is not the real server. It exists
// to run and test the library here: one in-memory SQLite database, providers are its tables, and
// rows travel as text (fields joined by a tab, rows by a newline).
// Start: mono AppServer.exe PORT USER PASSWORD

using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KSoCovacBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    // Mono sends a FaultException's text to the client only with exception details included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKSoCovacWCF
    {
        static SqliteConnection db;
        static string user, password;
        bool loggedIn;
        string company;

        static void Main(string[] args)
        {
            user = args[1];
            password = args[2];
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Command("create table salidas(programa, usuario, empresa); create table rmt(id integer primary key, datos); create table programas(codigo, ruta)").ExecuteNonQuery();
            var host = new ServiceHost(typeof(AppServer));
            string address = "net.tcp://localhost:" + args[0] + "/";
            host.AddServiceEndpoint(typeof(IKSoCovacWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            Console.WriteLine("AppServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        static SqliteCommand Command(string sql, params object[] values)
        {
            var cmd = new SqliteCommand(sql, db);
            foreach (object value in values)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = value });
            }
            return cmd;
        }

        static string Table(string provider)
        {
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        static string Row(SqliteDataReader reader)
        {
            var fields = new string[reader.FieldCount];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = Convert.ToString(reader.GetValue(i));
            }
            return string.Join("\t", fields);
        }

        static List<object> Rows(SqliteDataReader reader, int count)
        {
            var rows = new List<object>();
            while ((count == -1 || rows.Count < count) && reader.Read())
            {
                rows.Add(Row(reader));
            }
            return rows;
        }

        void CheckLogin()
        {
            if (!loggedIn)
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            loggedIn = (string)pDataIN[0] == user && (string)pDataIN[1] == password;
            pDataOUT = loggedIn ? new object[] { user } : new object[0];
            pStError = loggedIn ? "" : "Usuario o clave incorrectos";
            return loggedIn ? 0 : 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = new object[0];
            pStError = "";
            var values = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, values, 0, values.Length);
            try
            {
                using (var reader = Command((string)pDataIN[0], values).ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        return reader.RecordsAffected;
                    }
                    var rows = Rows(reader, -1);
                    pDataOUT = rows.ToArray();
                    return rows.Count;
                }
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return -1;
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            using (var reader = Command("select name from sqlite_master where type = 'table'").ExecuteReader())
            {
                return string.Join(",", Rows(reader, -1));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            using (var reader = Command("select * from " + Table(ProviderName)).ExecuteReader())
            {
                var names = new string[reader.FieldCount];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = reader.GetName(i);
                }
                return string.Join("\t", names);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            string sql = CommandText == "" ? "select * from " + Table(ProviderName) : CommandText;
            using (var reader = Command(sql, Params).ExecuteReader())
            {
                var rows = Rows(reader, Count);
                RecsOut = rows.Count;
                return string.Join("\n", rows);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            var errors = new List<string>();
            foreach (string row in ((string)Delta).Split('\n'))
            {
                string[] fields = row.Split('\t');
                string sql = "insert into " + Table(ProviderName) + " values (" + string.Join(", ", Array.ConvertAll(fields, f => "?")) + ")";
                try
                {
                    Command(sql, fields).ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            try
            {
                bool none = Params == null || Params as string == "";
                Command(CommandText, none ? new object[0] : new object[] { Params }).ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            using (var reader = Command("select * from " + Table(ProviderName)).ExecuteReader())
            {
                while (reader.Read())
                {
                    if (Convert.ToString(reader.GetValue(0)) == Convert.ToString(Row))
                    {
                        return AppServer.Row(reader);
                    }
                }
            }
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            string sql = (string)Data[0];
            return sql == "" ? null : Command(sql).ExecuteScalar();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = (string)pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Command("insert into salidas values (?, ?, ?)", pStCodProg, user, company).ExecuteNonQuery();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            Command("insert into rmt(datos) values (?)", string.Join("\t", pDataIN)).ExecuteNonQuery();
            return Convert.ToInt32(Command("select last_insert_rowid()").ExecuteScalar());
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                pDataOUT[i] = Convert.ToString(Command("select ruta from programas where codigo = ?", pArrPrograma[i]).ExecuteScalar());
            }
        }
    }
}
