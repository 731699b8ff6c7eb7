using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace ZALDETIX.LyncFEService.Common
{
    /// <summary>
    /// Turns switches written as -name, --name or /name into a name-to-value map, where a value
    /// follows after "=", ":" or a space and a bare switch counts as "true".
    /// </summary>
    public class ArgumentParser
    {
        readonly StringDictionary _dictionary;

        public ArgumentParser(IEnumerable<String> args)
        {
            _dictionary = new StringDictionary();
            
            // Splits once at the leading marker and once at the first separator; a ":" followed by
            // a backslash is not a separator, so a value like C:\dir stays whole.
            var splitter = new Regex(@"^-{1,2}|^/|=|:(?!\\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Strips one optional quote from each end, so "a b" becomes a b.
            var remover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string parameter = null;

            foreach (var txt in args)
            {
                // Look for new parameters (-,/ or --)
                // Only a token that starts with a marker is a switch, so a value such as host:5310
                // stays whole.
                var parts = txt.StartsWith("-") || txt.StartsWith("/") ? splitter.Split(txt, 3) : new[] { txt };

                // One part is a plain value, two is a bare switch, and three is a switch with its
                // value joined by "=" or ":".
                switch (parts.Length)
                {
                    // Found a value (for the last parameter found (space separator))
                    case 1:
                        if (parameter != null)
                        {
                            // The first value given for a name wins, and later duplicates are
                            // dropped without notice.
                            if (!_dictionary.ContainsKey(parameter))
                            {
                                parts[0] =
                                    remover.Replace(parts[0], "$1");

                                _dictionary.Add(parameter, parts[0]);
                            }
                            parameter = null;
                        }
                        // else Error: no parameter waiting for a value (skipped)
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. With no value, set it to true.
                        if (parameter != null)
                        {
                            if (!_dictionary.ContainsKey(parameter))
                                _dictionary.Add(parameter, "true");
                        }
                        // This switch is held until the next token shows whether it carries a
                        // value.
                        parameter = parts[1];
                        break;

                    // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. With no value, set it to true.
                        if (parameter != null)
                        {
                            if (!_dictionary.ContainsKey(parameter))
                                _dictionary.Add(parameter, "true");
                        }

                        parameter = parts[1];

                        // Remove possible enclosing characters (",')
                        if (!_dictionary.ContainsKey(parameter))
                        {
                            parts[2] = remover.Replace(parts[2], "$1");
                            _dictionary.Add(parameter, parts[2]);
                        }

                        parameter = null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if(parameter != null)
            {
                if (!_dictionary.ContainsKey(parameter))
                    _dictionary.Add(parameter, "true");
            }
        }

        /// <summary>
        /// Returns null when the name was never passed, since StringDictionary gives null for
        /// missing keys; keys are matched without regard to case.
        /// </summary>
        public string this[string name]
        {
            get
            {
                return (_dictionary[name]);
            }
        }


        /// <summary>
        /// Only a value that bool.TryParse accepts as true gives true; a missing, empty or
        /// unparsable value gives false.
        /// </summary>
        public Boolean GetBoolean(string name)
        {
            var value = _dictionary[name];

            if(string.IsNullOrWhiteSpace(value))
                return false;

            var result = false;

            try
            {
                bool.TryParse(value, out result);
            }
            catch (Exception)
            {
                return false;
            }
            
            return result;
        }

        /// <summary>
        /// Never returns null, so a missing switch reads as an empty string.
        /// </summary>
        public string GetString (string name)
        {
            var value = _dictionary[name];

            return string.IsNullOrWhiteSpace(value) ? string.Empty : value;
        }
    }
}
