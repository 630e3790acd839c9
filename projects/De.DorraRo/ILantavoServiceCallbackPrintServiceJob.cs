namespace De.DorraRo
{
    /// <summary>
    /// Print set submission callbacks; a null result means the client gave no decision.
    /// </summary>
    public interface ILantavoServiceCallbackPrintServiceJob
    {
        /// <summary>
        /// Forwards calls to callbacks - for PrintSetReceived event of PrintService
        /// </summary>
        bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - for PrintSetReceived event of PrintService
        /// </summary>
        bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - when receiving a print set fails on job preparation.
        /// This happens the next time a connected server sends source data for the job to the
        /// Child Service.
        /// </summary>
        void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e);
    }
}
