namespace Galvavio.Ultrascale
{
    /// <summary>
    /// Specifies SocketMessageId.
    /// </summary>
    enum SocketMessageId
    {
        /// <summary>
        /// Implicit numbering continues from here, so Data is 3 and SetChallenge is 12. The values
        /// go over the wire, so inserting a member shifts every later value.
        /// </summary>
        SMID_ErrorOccured = 1,
        SMID_RenderingParameters,
        SMID_Data,				// May sent by the client or the server
        SMID_Seek,				// Sent by the server
        SMID_DataEnd,			// May be sent by the client or the server
        SMID_RenderingParameterBaseUrl,
        SMID_RenderingParameterInputBytesID,
        SMID_RenderingParameterOutputBytesID,
        SMID_NOP,
        SMID_GetChallenge,		// Sent by the client
        SMID_AuthorizeRequest,	// Sent by the client

        SMID_SetChallenge,
        
        /// <summary>
        /// Numbering restarts at 14, so 13 has no member. ComputePageCount is 16 and
        /// DocumentStatistics is 17.
        /// </summary>
        SMID_RenderingParameterTemplateBytes = 14,
        SMID_RenderingParameterLanguageBytes,

        SMID_ComputePageCount,
        SMID_DocumentStatistics
    }
}
