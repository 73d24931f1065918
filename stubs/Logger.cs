// Stand-in for the maker's logging library: each line goes to the console with time, level, type and message.
namespace Torritix.SupportAssist.Client.Logger;

public interface ILogger
{
    void Info(string message);
    void Debug(string message);
    void Error(string message);
}

public static class LogManager
{
    public static ILogger GetLogger(Type type) => new ConsoleLogger(type);
}

internal sealed class ConsoleLogger(Type type) : ILogger
{
    public void Info(string message) => Write("INFO", message);
    public void Debug(string message) => Write("DEBUG", message);
    public void Error(string message) => Write("ERROR", message);
    private void Write(string level, string message) => Console.WriteLine($"{DateTime.Now:O} {level} {type.Name} {message}");
}
