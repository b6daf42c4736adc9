
namespace schemas.multicard.nl.cashless.services
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionRequest", Namespace="http://schemas.multicard.nl/cashless/services")]
    public partial class TransactionRequest : object
    {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Amount { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CertificateID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Currency { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TransactionItem[] Items { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MUID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MinimumAge { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Reference { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RequestDate { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SamUID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Signature { get; set; }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionItem", Namespace="http://schemas.multicard.nl/cashless/services")]
    public partial class TransactionItem : object
    {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Quantity { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int UnitPrice { get; set; }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionResponse", Namespace="http://schemas.multicard.nl/cashless/services")]
    public partial class TransactionResponse : object
    {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Code { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TicketID { get; set; }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WalletRequest", Namespace="http://schemas.multicard.nl/cashless/services")]
    public partial class WalletRequest : object
    {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CertificateID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Currency { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeTransactions { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MUID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RequestDate { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SamUID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Signature { get; set; }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WalletResponse", Namespace="http://schemas.multicard.nl/cashless/services")]
    public partial class WalletResponse : object
    {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> Balance { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Code { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message { get; set; }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IPaymentService")]
public interface IPaymentService
{
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/DoPaymentTransaction", ReplyAction="http://tempuri.org/IPaymentService/DoPaymentTransactionResponse")]
    DoPaymentTransactionResponse DoPaymentTransaction(DoPaymentTransactionRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/DoChargeTransaction", ReplyAction="http://tempuri.org/IPaymentService/DoChargeTransactionResponse")]
    DoChargeTransactionResponse DoChargeTransaction(DoChargeTransactionRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/DoRefundTransaction", ReplyAction="http://tempuri.org/IPaymentService/DoRefundTransactionResponse")]
    DoRefundTransactionResponse DoRefundTransaction(DoRefundTransactionRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/DoTransferTransaction", ReplyAction="http://tempuri.org/IPaymentService/DoTransferTransactionResponse")]
    DoTransferTransactionResponse DoTransferTransaction(DoTransferTransactionRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/RetrieveWallet", ReplyAction="http://tempuri.org/IPaymentService/RetrieveWalletResponse")]
    RetrieveWalletResponse RetrieveWallet(RetrieveWalletRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/SendAlert", ReplyAction="http://tempuri.org/IPaymentService/SendAlertResponse")]
    SendAlertResponse SendAlert(SendAlertRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/IsOnline", ReplyAction="http://tempuri.org/IPaymentService/IsOnlineResponse")]
    IsOnlineResponse IsOnline(IsOnlineRequest request);
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="DoPaymentTransaction", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class DoPaymentTransactionRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.TransactionRequest request;
    
    public DoPaymentTransactionRequest()
    {
    }
    
    public DoPaymentTransactionRequest(schemas.multicard.nl.cashless.services.TransactionRequest request)
    {
        this.request = request;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="DoPaymentTransactionResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class DoPaymentTransactionResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.TransactionResponse DoPaymentTransactionResult;
    
    public DoPaymentTransactionResponse()
    {
    }
    
    public DoPaymentTransactionResponse(schemas.multicard.nl.cashless.services.TransactionResponse DoPaymentTransactionResult)
    {
        this.DoPaymentTransactionResult = DoPaymentTransactionResult;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="DoChargeTransaction", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class DoChargeTransactionRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.TransactionRequest request;
    
    public DoChargeTransactionRequest()
    {
    }
    
    public DoChargeTransactionRequest(schemas.multicard.nl.cashless.services.TransactionRequest request)
    {
        this.request = request;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="DoChargeTransactionResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class DoChargeTransactionResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.TransactionResponse DoChargeTransactionResult;
    
    public DoChargeTransactionResponse()
    {
    }
    
    public DoChargeTransactionResponse(schemas.multicard.nl.cashless.services.TransactionResponse DoChargeTransactionResult)
    {
        this.DoChargeTransactionResult = DoChargeTransactionResult;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="DoRefundTransaction", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class DoRefundTransactionRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.TransactionRequest request;
    
    public DoRefundTransactionRequest()
    {
    }
    
    public DoRefundTransactionRequest(schemas.multicard.nl.cashless.services.TransactionRequest request)
    {
        this.request = request;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="DoRefundTransactionResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class DoRefundTransactionResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.TransactionResponse DoRefundTransactionResult;
    
    public DoRefundTransactionResponse()
    {
    }
    
    public DoRefundTransactionResponse(schemas.multicard.nl.cashless.services.TransactionResponse DoRefundTransactionResult)
    {
        this.DoRefundTransactionResult = DoRefundTransactionResult;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="DoTransferTransaction", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class DoTransferTransactionRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.TransactionRequest request;
    
    public DoTransferTransactionRequest()
    {
    }
    
    public DoTransferTransactionRequest(schemas.multicard.nl.cashless.services.TransactionRequest request)
    {
        this.request = request;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="DoTransferTransactionResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class DoTransferTransactionResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.TransactionResponse DoTransferTransactionResult;
    
    public DoTransferTransactionResponse()
    {
    }
    
    public DoTransferTransactionResponse(schemas.multicard.nl.cashless.services.TransactionResponse DoTransferTransactionResult)
    {
        this.DoTransferTransactionResult = DoTransferTransactionResult;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="RetrieveWallet", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class RetrieveWalletRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.WalletRequest request;
    
    public RetrieveWalletRequest()
    {
    }
    
    public RetrieveWalletRequest(schemas.multicard.nl.cashless.services.WalletRequest request)
    {
        this.request = request;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="RetrieveWalletResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class RetrieveWalletResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public schemas.multicard.nl.cashless.services.WalletResponse RetrieveWalletResult;
    
    public RetrieveWalletResponse()
    {
    }
    
    public RetrieveWalletResponse(schemas.multicard.nl.cashless.services.WalletResponse RetrieveWalletResult)
    {
        this.RetrieveWalletResult = RetrieveWalletResult;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="SendAlert", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class SendAlertRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public string message;
    
    public SendAlertRequest()
    {
    }
    
    public SendAlertRequest(string message)
    {
        this.message = message;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="SendAlertResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class SendAlertResponse
{
    
    public SendAlertResponse()
    {
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="IsOnline", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class IsOnlineRequest
{
    
    public IsOnlineRequest()
    {
    }
}

[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="IsOnlineResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class IsOnlineResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public System.Int32 IsOnlineResult;
    
    public IsOnlineResponse()
    {
    }
    
    public IsOnlineResponse(System.Int32 IsOnlineResult)
    {
        this.IsOnlineResult = IsOnlineResult;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public partial class PaymentServiceClient : System.ServiceModel.ClientBase<IPaymentService>, IPaymentService
{
    
    public PaymentServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
    }
    
    public DoPaymentTransactionResponse DoPaymentTransaction(DoPaymentTransactionRequest request)
    {
        return base.Channel.DoPaymentTransaction(request);
    }
    
    public DoChargeTransactionResponse DoChargeTransaction(DoChargeTransactionRequest request)
    {
        return base.Channel.DoChargeTransaction(request);
    }
    
    public DoRefundTransactionResponse DoRefundTransaction(DoRefundTransactionRequest request)
    {
        return base.Channel.DoRefundTransaction(request);
    }
    
    public DoTransferTransactionResponse DoTransferTransaction(DoTransferTransactionRequest request)
    {
        return base.Channel.DoTransferTransaction(request);
    }
    
    public RetrieveWalletResponse RetrieveWallet(RetrieveWalletRequest request)
    {
        return base.Channel.RetrieveWallet(request);
    }
    
    public SendAlertResponse SendAlert(SendAlertRequest request)
    {
        return base.Channel.SendAlert(request);
    }
    
    public IsOnlineResponse IsOnline(IsOnlineRequest request)
    {
        return base.Channel.IsOnline(request);
    }
}
