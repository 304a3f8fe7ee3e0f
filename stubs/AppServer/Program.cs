// Stand-in for the application server: a plain WCF service of the contract in
// src/ServiceReference/IAppServerContract.cs, run under Mono, that computes each answer from what
// it is sent and keeps its data in one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using AppServerClient.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// One instance a client session. Every operation but ProgramLogin needs a login in the same
    /// session first.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerContract
    {
        /// <summary>
        /// The database all sessions share, opened at start.
        /// </summary>
        static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");

        bool loggedIn;

        public static void OpenDatabase()
        {
            Db.Open();
            Run("CREATE TABLE llamadas (operacion, datos)", new object[0], 0);
        }

        /// <summary>
        /// Runs a statement with its values as @p1, @p2, … and returns at most max rows (all when
        /// max is 0 or less), each an object[] with DBNull as null.
        /// </summary>
        static List<object[]> Run(string sql, IList<object> values, int max)
        {
            List<object[]> rows = new List<object[]>();
            lock (Db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, Db))
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while ((max <= 0 || rows.Count < max) && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                }
            }
            return rows;
        }

        static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        void CheckLogin()
        {
            if (!loggedIn)
            {
                throw new FaultException("This session has not logged in");
            }
        }

        void Record(string operacion, IEnumerable<object> datos)
        {
            CheckLogin();
            Run("INSERT INTO llamadas (operacion, datos) VALUES (@p1, @p2)", new object[] { operacion, string.Join("|", datos) }, 0);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            if (user == "")
            {
                pDataOUT = new object[0];
                pStError = "The user is empty";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Record("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Record("AsignaEmpresa", pDataIN);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Record("GenerarRMT", pDataIN);
            return 0;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(Convert.ToString).Concat(new[] { pStParams, pStTipUsua, pStCodUsua }).ToArray<object>();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Run(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToList(), 0).Select(row => string.Join("|", row)).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return Run("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0], 0).Select(row => row[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return Run("SELECT name FROM pragma_table_info(@p1)", new object[] { ProviderName }, 0).Select(row => row[0]).ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            string sql = CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText;
            object[] rows = Run(sql, Params ?? new object[0], Count).ToArray<object>();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    string names = string.Join(", ", row.Select((v, i) => "@p" + (i + 1)));
                    Run("INSERT INTO " + Table(ProviderName) + " VALUES (" + names + ")", row, 0);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Run(CommandText, Params as object[] ?? new[] { Params }, 0);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Row;
        }
    }

    /// <summary>
    /// Serializes each operation's messages with object[] as a known type, which Mono does not take
    /// from the contract's ServiceKnownType attributes.
    /// </summary>
    class ObjectArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ObjectArraySerializerBehavior(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Sends each exception's text as a fault that relates to the request, so that the client
    /// matches it with its call.
    /// </summary>
    class FaultBehavior : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            AppServerService.OpenDatabase();
            string address = "net.tcp://localhost:" + args[0] + "/KNmNosldWCF";
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArraySerializerBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultBehavior());
            host.Open();
            Console.WriteLine("AppServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
