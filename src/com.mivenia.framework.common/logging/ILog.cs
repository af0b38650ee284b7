/*
 * Four logging levels, from Debug to Error, each taking a finished message string.
 */
namespace com.mivenia.framework.common.logging
{
    public interface ILog
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }
}
