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
