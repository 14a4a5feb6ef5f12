using System.Collections.Generic;

namespace OWSPALoaderCli
{
    /// <summary>
    /// The command line as options: "-name value", or "-name" alone, which is present with the value
    /// "true". A value may be a path that starts with '/'.
    /// </summary>
    public class Arguments
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        public Arguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-"))
                {
                    continue;
                }

                string name = args[i].TrimStart('-');
                if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                {
                    parameters[name] = args[++i];
                }
                else
                {
                    parameters[name] = "true";
                }
            }
        }

        /// <summary>
        /// The option's value, or null when the option is absent.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return parameters.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
