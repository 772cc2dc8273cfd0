// Stand-in for the application server that KNmRrcsw talks to: it hosts IKNmRrcswWCF on
// net.tcp and answers from what it is sent and what earlier calls stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRrcswBD.ServiceReference;

namespace KNmRrcswServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRrcswService : IKNmRrcswWCF
    {
        static string user, password;
        // Providers are shared by all sessions: their rows, and the command and params kept by AS_Execute.
        static readonly Dictionary<string, List<object>> rows = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object[]> executed = new Dictionary<string, object[]>();

        bool loggedIn;
        string programCode, company;

        public static ServiceHost Open(int port, string serverUser, string serverPassword)
        {
            user = serverUser;
            password = serverPassword;
            var host = new ServiceHost(typeof(KNmRrcswService));
            host.AddServiceEndpoint(typeof(IKNmRrcswWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmRrcswWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Console.WriteLine("Serving " + Open(int.Parse(args[0]), args[1], args[2]).Description.Endpoints[0].Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        void CheckLogin()
        {
            if (!loggedIn)
                throw new FaultException("Not logged in");
        }

        static List<object> Provider(string name)
        {
            lock (rows)
            {
                if (!rows.ContainsKey(name))
                    throw new FaultException("Unknown provider " + name);
                return rows[name];
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            loggedIn = pDataIN.Length == 2 && Equals(pDataIN[0], user) && Equals(pDataIN[1], password);
            pDataOUT = loggedIn ? new object[] { user } : new object[0];
            pStError = loggedIn ? "" : "Wrong user or password";
            return loggedIn ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (rows)
            {
                if (!rows.ContainsKey(ProviderName))
                    rows[ProviderName] = new List<object>();
                rows[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            List<object> found;
            lock (rows)
                found = Provider(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToList();
            RecsOut = found.Count;
            return string.Join("\n", found);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            Provider(ProviderName);
            return string.Join("\n", Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (rows)
                return string.Join("\n", rows.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            Provider(ProviderName);
            lock (executed)
                return executed.ContainsKey(ProviderName) ? executed[ProviderName][1] : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            Provider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Provider(ProviderName);
            lock (executed)
                executed[ProviderName] = new object[] { CommandText, Params };
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            programCode = pStCodProg;
            Console.WriteLine("ActualizarSalidas " + programCode);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(p => (object)System.IO.Path.Combine("programs", p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = string.Join(" ", pDataIN);
            Console.WriteLine("AsignaEmpresa " + company);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = pDataIN.Skip(1).ToArray();
            pStError = string.IsNullOrEmpty(pDataIN[0] as string) ? "Empty statement" : "";
            return pStError == "" ? 0 : 1;
        }
    }
}
