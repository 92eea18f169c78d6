// Stand-in for the application server that hosts IKSoOhabiWCF: it keeps a little state per
// session and answers each operation plainly, with no database behind it.
// Usage: mono StandIn.exe PORT USER PASSWORD
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KSoOhabiBD.ServiceReference;
namespace StandIn {
    class Program {
        public static string User;
        public static string Password;

        static void Main(string[] args) {
            User = args[1];
            Password = args[2];
            ServiceHost host = new ServiceHost(typeof(StandInService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKSoOhabiWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/IKSoOhabiWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations) {
                operation.Behaviors.Add(new PartFormatter());
            }
            host.Description.Behaviors.Add(new FaultReplies());
            host.Open();
            Console.WriteLine("listening");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class StandInService : IKSoOhabiWCF {
        string user;
        string company;
        int rmt;
        Dictionary<string, object> paramsByProvider = new Dictionary<string, object>();

        void LoggedIn() {
            if (user == null) throw new FaultException("not logged in");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            LoggedIn();
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            LoggedIn();
            paramsByProvider[ProviderName] = Params;
            RecsOut = Params.Length;
            return new object[] { ProviderName, CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            LoggedIn();
            return Data;
        }

        public object AS_GetProviderNames() {
            LoggedIn();
            return string.Join(",", paramsByProvider.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            LoggedIn();
            object recorded;
            paramsByProvider.TryGetValue(ProviderName, out recorded);
            return recorded;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            LoggedIn();
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            LoggedIn();
            paramsByProvider[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            if ((pDataIN[0] as string) == Program.User && (pDataIN[1] as string) == Program.Password) {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "login refused";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            LoggedIn();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            LoggedIn();
            if (string.IsNullOrEmpty(pStCodProg)) throw new FaultException("program code required");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            LoggedIn();
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN) {
            LoggedIn();
            return ++rmt;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            LoggedIn();
            company = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            LoggedIn();
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0]))) {
                pDataOUT = new object[0];
                pStError = "SQL required";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Mono's dispatcher ignores [ServiceKnownType(typeof(object[]))], so each part is read and
    /// written here with object[] as a known type. It also prints one line for each request.
    /// </summary>
    class PartFormatter : IOperationBehavior, IDispatchMessageFormatter {
        OperationDescription operation;

        DataContractSerializer Serializer(Type type, string partName) {
            return new DataContractSerializer(type, partName, operation.DeclaringContract.Namespace, new Type[] { typeof(object[]) });
        }

        static string Show(object value) {
            if (value is object[]) return "{" + string.Join(", ", ((object[])value).Select(Show)) + "}";
            return value == null ? "null" : value.ToString();
        }

        public void DeserializeRequest(Message message, object[] parameters) {
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement(operation.Name, operation.DeclaringContract.Namespace);
            int i = 0;
            foreach (ParameterInfo parameter in operation.SyncMethod.GetParameters().Where(p => !p.IsOut)) {
                Type type = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
                parameters[i++] = Serializer(type, parameter.Name).ReadObject(reader);
            }
            Console.WriteLine(operation.Name + " " + string.Join(" ", parameters.Select(Show)));
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result) {
            return Message.CreateMessage(version, operation.Messages[1].Action, new Body(writer => {
                MethodInfo method = operation.SyncMethod;
                writer.WriteStartElement(operation.Name + "Response", operation.DeclaringContract.Namespace);
                if (method.ReturnType != typeof(void)) {
                    Serializer(method.ReturnType, operation.Name + "Result").WriteObject(writer, result);
                }
                int i = 0;
                foreach (ParameterInfo parameter in method.GetParameters().Where(p => p.ParameterType.IsByRef)) {
                    Serializer(parameter.ParameterType.GetElementType(), parameter.Name).WriteObject(writer, parameters[i++]);
                }
                writer.WriteEndElement();
            }));
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatch) {
            operation = operationDescription;
            dispatch.Formatter = this;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection parameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation proxy) { }
        public void Validate(OperationDescription operationDescription) { }
    }

    class Body : BodyWriter {
        Action<XmlDictionaryWriter> write;

        public Body(Action<XmlDictionaryWriter> write) : base(true) {
            this.write = write;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer) {
            write(writer);
        }
    }

    /// <summary>
    /// The .NET client never matches Mono's own fault reply, so the fault is built here and
    /// related to the request.
    /// </summary>
    class FaultReplies : IServiceBehavior, IErrorHandler {
        public bool HandleError(Exception error) {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault) {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null),
                new FaultReason(error.Message)), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current?.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host) {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }
        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }
}
