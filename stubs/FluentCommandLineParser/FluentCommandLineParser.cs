// Stand-in for FluentCommandLineParser (Fclp): parses -x VALUE / --name VALUE options and a help option
using System.ComponentModel;
using System.Globalization;

namespace Fclp;

public interface ICommandLineOption
{
    string ShortName { get; }
    string LongName { get; }
    string Description { get; }
    void Bind(string value);
}

public class CommandLineOption<T>(string shortName, string longName) : ICommandLineOption
{
    private Action<T> callback;
    public string ShortName => shortName;
    public string LongName => longName;
    public string Description { get; private set; }

    public CommandLineOption<T> Callback(Action<T> callback)
    {
        this.callback = callback;
        return this;
    }

    public CommandLineOption<T> WithDescription(string description)
    {
        Description = description;
        return this;
    }

    public void Bind(string value) => callback?.Invoke((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value)!);
}

public class HelpCommandLineOption
{
    private Action<string> callback;
    internal string[] Names { get; set; } = [];

    public HelpCommandLineOption Callback(Action<string> callback)
    {
        this.callback = callback;
        return this;
    }

    public void ShowHelp(IEnumerable<ICommandLineOption> options) =>
        callback?.Invoke(string.Join(Environment.NewLine, options.Select(o => $"-{o.ShortName}, --{o.LongName}\t{o.Description}")));
}

public class CommandLineParserResult
{
    internal List<string> Errors { get; } = new();
    public bool HasErrors => Errors.Count > 0;
    public string ErrorText => string.Join(Environment.NewLine, Errors);
}

public class FluentCommandLineParser
{
    private readonly List<ICommandLineOption> options = new();
    public IEnumerable<ICommandLineOption> Options => options;
    public HelpCommandLineOption HelpOption { get; } = new();

    public CommandLineOption<T> Setup<T>(char shortOption, string longOption)
    {
        var o = new CommandLineOption<T>(shortOption.ToString(), longOption);
        options.Add(o);
        return o;
    }

    public HelpCommandLineOption SetupHelp(params string[] helpArgs)
    {
        HelpOption.Names = helpArgs;
        return HelpOption;
    }

    // Arguments that are not options (such as the program path) are skipped; an option takes the next argument as its value.
    public CommandLineParserResult Parse(string[] args)
    {
        var result = new CommandLineParserResult();
        for (var i = 0; i < args.Length; i++)
        {
            var a = args[i];
            // Only the separate-argument form is read here; a value joined to its option by = or
            // :, which Fclp also accepts, stays in the name and is reported as an unknown option.
            if (!a.StartsWith('-') || a.Length < 2) continue;
            var isLong = a.StartsWith("--");
            var name = a.Substring(isLong ? 2 : 1);
            if (HelpOption.Names.Contains(name))
            {
                HelpOption.ShowHelp(options);
                continue;
            }
            var o = options.FirstOrDefault(x => isLong ? x.LongName == name : x.ShortName == name);
            if (o == null)
                result.Errors.Add($"Unknown option: {a}");
            else if (i + 1 >= args.Length || args[i + 1].StartsWith('-'))
                result.Errors.Add($"Option {a} needs a value");
            else
            {
                try { o.Bind(args[++i]); }
                catch (Exception e) { result.Errors.Add($"Option {a}: {e.Message}"); }
            }
        }
        return result;
    }
}
