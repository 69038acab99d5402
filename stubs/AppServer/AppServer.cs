// Stand-in for the application server: serves the IKNmIccosWCF contract on this machine so that
// KNmIccos has a peer. It runs no database; each answer is made from the request and the session.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using KNmIccosBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmIccosWCF
    {
        // Midas provider data, shared by all sessions so that it outlives a re-login.
        static readonly Dictionary<string, object> store = new Dictionary<string, object>();
        string user, company;

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmIccosWCF), new NetTcpBinding(), "net.tcp://localhost:" + port + "/IKNmIccosWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8010;
            Open(port);
            Console.WriteLine("Listening on net.tcp://localhost:" + port + "/IKNmIccosWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args) + ")");
            if (user == null)
                throw new FaultException("La sesion no ha iniciado: " + operation + " requiere ProgramLogin");
        }

        static object Kept(string ProviderName)
        {
            lock (store)
            {
                if (!store.ContainsKey(ProviderName))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                return store[ProviderName];
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName);
            lock (store)
                store[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, CommandText);
            object res = Kept(ProviderName);
            RecsOut = Params.Length;
            OwnerData = CommandText;
            return res;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (store)
                return string.Join(",", store.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            return Kept(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, RequestType);
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText);
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Console.WriteLine("ProgramLogin(" + name + ")");
            pDataOUT = null;
            if (name == "")
            {
                pStError = "Usuario o clave no validos";
                return 1;
            }
            user = name;
            pStError = "";
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN.Length);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Codigo de programa vacio");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma.Length, pStTipUsua, pStCodUsua);
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = Path.Combine(pStTipUsua ?? "", pArrPrograma[i] + ".exe");
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN.Length);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN[0]);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = Convert.ToString(pDataIN[0]);
            Call("EjecutarSQL", sql);
            pDataOUT = null;
            if (sql == "")
            {
                pStError = "Texto SQL vacio";
                return 1;
            }
            pStError = "";
            pDataOUT = new object[] { company, sql };
            return 0;
        }
    }
}
