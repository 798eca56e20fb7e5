[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.obrotro.com/pvs/mapi/commandset", ConfigurationName="ICommandSet")]
public interface ICommandSet
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteMapiReturnNext", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteMapiReturnNextResponse")]
    SoapServer.MapiReturn ExecuteMapiReturnNext(out System.Collections.Generic.KeyValuePair<string, SoapServer.MapiReturn>[] records, out string message, string nextGUID);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteAdd", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteAddResponse")]
    SoapServer.MapiReturn ExecuteAdd(out string resultId, string command, System.Collections.Generic.KeyValuePair<string, string>[] record);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteDelete", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteDeleteResponse")]
    SoapServer.MapiReturn ExecuteDelete(string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteGet", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteGetResponse")]
    SoapServer.MapiReturn ExecuteGet(out System.Collections.Generic.KeyValuePair<string, string>[][] records, string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters, string sortField, bool ascending, string[] fields);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteGetFirst", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteGetFirstResponse")]
    SoapServer.MapiReturn ExecuteGetFirst(out System.Collections.Generic.KeyValuePair<string, string>[][] records, out int totalCount, out string nextGUID, string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters, string sortField, bool ascending, string[] fields);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteGetNext", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteGetNextResponse")]
    SoapServer.MapiReturn ExecuteGetNext(out System.Collections.Generic.KeyValuePair<string, string>[][] records, string nextGUID);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteInfo", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteInfoResponse")]
    SoapServer.MapiReturn ExecuteInfo(out System.Collections.Generic.KeyValuePair<string, string>[][] records, string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters, string[] fields);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRun", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunResponse")]
    SoapServer.MapiReturn ExecuteRun(string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunWithReturn", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunWithReturnResponse")]
    SoapServer.MapiReturn ExecuteRunWithReturn(out string rv, string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayInput", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayInputResponse")]
    SoapServer.MapiReturn ExecuteRunByteArrayInput(string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters, byte[] dataIn);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayInputFirst", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayInputFirstResponse")]
    SoapServer.MapiReturn ExecuteRunByteArrayInputFirst(string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters, byte[] dataIn, int totalLength, string nextGUID);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayInputNext", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayInputNextResponse")]
    SoapServer.MapiReturn ExecuteRunByteArrayInputNext(string nextGUID, byte[] dataIn);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayOutput", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayOutputResponse")]
    SoapServer.MapiReturn ExecuteRunByteArrayOutput(out byte[] dataOut, string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayOutputFirst", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayOutputFirstResponse")]
    SoapServer.MapiReturn ExecuteRunByteArrayOutputFirst(out byte[] dataOut, out int totalLength, out string nextGUID, string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayOutputNext", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteRunByteArrayOutputNextResponse")]
    SoapServer.MapiReturn ExecuteRunByteArrayOutputNext(out byte[] dataOut, string nextGUID);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteSet", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteSetResponse")]
    SoapServer.MapiReturn ExecuteSet(string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters, System.Collections.Generic.KeyValuePair<string, string>[] fields);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteSetList", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteSetListResponse")]
    SoapServer.MapiReturn ExecuteSetList(string command, System.Collections.Generic.KeyValuePair<string, string>[] parameters, System.Collections.Generic.KeyValuePair<string, string>[][] records);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteMacroSet", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/ExecuteMacroSetResponse")]
    SoapServer.MapiReturn ExecuteMacroSet(SoapServer.TransactionCommand[] commands);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/KeepAlive", ReplyAction="http://www.obrotro.com/pvs/mapi/commandset/ICommandSet/KeepAliveResponse")]
    int KeepAlive(int data);
}
