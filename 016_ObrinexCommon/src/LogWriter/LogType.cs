/*
 * Kinds of log entry; AddEntry prints the name, INFO or ERROR.
 */
namespace Obrinex.Common.LogWriter
{
	public enum LogType
	{
		INFO,
		ERROR,
	}
}
