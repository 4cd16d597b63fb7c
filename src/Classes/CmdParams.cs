using System;
using System.Collections.Generic;

namespace Garranix.Classes
{
    /// <summary>
    /// The switches of a command line: -name, --name or /name, each optionally with :value or
    /// =value. Names are not case-sensitive; other words are ignored.
    /// </summary>
    public class CmdParams
    {
        private readonly Dictionary<string, string> _params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CmdParams(string[] args)
        {
            foreach (string sArg in args)
            {
                if (!sArg.StartsWith("-") && !sArg.StartsWith("/"))
                    continue;

                string sSwitch = sArg.TrimStart('-', '/');
                int i = sSwitch.IndexOfAny(new[] { ':', '=' });
                _params[i < 0 ? sSwitch : sSwitch.Substring(0, i)] = i < 0 ? string.Empty : sSwitch.Substring(i + 1);
            }
        }

        /// <summary>
        /// The value of a switch: "" for a bare switch, null for one not given.
        /// </summary>
        public string this[string sName]
        {
            get
            {
                string sValue;
                return _params.TryGetValue(sName, out sValue) ? sValue : null;
            }
        }
    }
}
