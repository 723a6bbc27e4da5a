namespace DatevDocumentManagement.Classes
{

    /// <summary>
    /// Exit codes that will be returned from the program accordingly
    /// </summary>
    public enum ProgramExitCodes
    {
        /// <summary>
        /// Failure is 0 here, so callers must test for TransferSuccessfull (11) rather than zero.
        /// </summary>
        OtherError = 0,
        TransferSuccessfull = 11,
        ClientCouldNotBeDetermined = 77,
        DataCouldNotBeRead = 88,
        PostError = 99,
    }
}
