namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// Outcome of a service method, compared with ServiceResult.ErrorCode; 0 means success.
    /// </summary>
    public enum MethodResultState
    {
        Successful = 0
    }
}
