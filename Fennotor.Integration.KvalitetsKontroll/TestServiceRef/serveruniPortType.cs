namespace Fennotor.Integration.KvalitetsKontroll.TestServiceRef
{
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Name = "server.uniPortType", Namespace = "urn:server.uni", ConfigurationName = "TestServiceRef.serveruniPortType")]
    public interface serveruniPortType
    {
        /// <remarks/>
        [OperationContractAttribute(Action = "urn:server.uni#UpdateEmployee", ReplyAction = "*")]
        [XmlSerializerFormatAttribute(Style = OperationFormatStyle.Rpc, SupportFaults = true, Use = OperationFormatUse.Encoded)]
        string UpdateEmployee(string username, string password, string xml);

        /// <remarks/>
        [OperationContractAttribute(Action = "urn:server.uni#UpdateProject", ReplyAction = "*")]
        [XmlSerializerFormatAttribute(Style = OperationFormatStyle.Rpc, SupportFaults = true, Use = OperationFormatUse.Encoded)]
        string UpdateProject(string username, string password, string xml);

        /// <remarks/>
        [OperationContractAttribute(Action = "urn:server.uni#DeviationReceived", ReplyAction = "*")]
        [XmlSerializerFormatAttribute(Style = OperationFormatStyle.Rpc, SupportFaults = true, Use = OperationFormatUse.Encoded)]
        string DeviationReceived(string username, string password, int avvikId);

        /// <remarks/>
        [OperationContractAttribute(Action = "urn:server.uni#GetDeviation", ReplyAction = "*")]
        [XmlSerializerFormatAttribute(Style = OperationFormatStyle.Rpc, SupportFaults = true, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(DeviationImageModel))]
        DeviationModel GetDeviation(string username, string password, int avvikId);

        /// <remarks/>
        [OperationContractAttribute(Action = "urn:server.uni#GetDeviations", ReplyAction = "*")]
        [XmlSerializerFormatAttribute(Style = OperationFormatStyle.Rpc, SupportFaults = true, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(DeviationImageModel))]
        DeviationModel[] GetDeviations(string username, string password, int uniProjectNr);

        /// <remarks/>
        [OperationContractAttribute(Action = "urn:server.uni#GetDeviations", ReplyAction = "*")]
        [XmlSerializerFormatAttribute(Style = OperationFormatStyle.Rpc, SupportFaults = true, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(DeviationImageModel))]
        [return: System.ServiceModel.MessageParameter(Name = "GetDeviationsResult")]
        DeviationModel[] GetAllDeviations(string username, string password);
    }
}
