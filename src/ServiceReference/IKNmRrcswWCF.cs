using System;
using System.ServiceModel;

namespace KNmRrcswBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRrcswWCF", SessionMode = SessionMode.Required)]
    public interface IKNmRrcswWCF
    {        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRrcswWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]        
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmRrcswWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]        
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
                
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRrcswWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]        
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRrcswWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRrcswWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]        
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmRrcswWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]        
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/AS_Execute", ReplyAction="http://kactus/IKNmRrcswWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]        
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRrcswWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]        
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/Generic", ReplyAction="http://kactus/IKNmRrcswWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]        
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRrcswWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRrcswWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRrcswWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]        
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRrcswWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]        
        int GenerarRMT(object[] pDataIN);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRrcswWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]        
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContract(Action="http://kactus/IKNmRrcswWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRrcswWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]        
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
