/*
 * Names the message ids exchanged over the socket, and the logging levels.
 */
namespace Galvavio.Ultrascale
{
	/// <summary>
	/// Ids travel as 32-bit integers, and Receiver casts them straight to this enum.
	/// </summary>
	enum SocketMessageId
	{
		SMID_ErrorOccured = 1,
		SMID_RenderingParameters = 2,
		SMID_Data = 3,
		SMID_Seek = 4,
		SMID_DataEnd = 5,
		SMID_RenderingParameterBaseUrl = 6,
		SMID_RenderingParameterInputBytesID = 7,
		SMID_RenderingParameterOutputBytesID = 8,
		SMID_NOP = 9,

		SMID_GetChallenge = 10,
		SMID_AuthorizeRequest = 11,
		SMID_SetChallenge = 12,
		SMID_RenderingParameterTemplateBytes = 14,
		SMID_RenderingParameterLanguageBytes = 15,
	}

	public enum LogLevel
	{
		None = 0x00,
		Errors = 0x01,
		ErrorsAndWarnings = 0x02,
		AllExceptTrace = 0x03,
		All = 0x04,
	}
}
