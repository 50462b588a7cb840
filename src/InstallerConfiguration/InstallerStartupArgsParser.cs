/*
 * Parses the installer's command line: whitespace-separated, case-insensitive switches /install
 * (the default), /uninstall, /update, /hardremove, /repair, /silent, /product=NAME,
 * /version=A.B.C.D and /affid=VALUE. Any other word is rejected with ArgumentException.
 */
using System;

namespace Installer.Core.InstallerConfiguration
{
    public class InstallerStartupArgsParser
    {
        private readonly string _args;

        public InstallerStartupArgsParser(string args)
        {
            // With null or empty text the loop below runs zero times and every property keeps its
            // default value.
            _args = args ?? string.Empty;
        }

        public IInstallerStartupArgs ParseArgs()
        {
            var result = new InstallerStartupArgs(_args);
            // A null separator array splits on any whitespace and RemoveEmptyEntries drops runs of
            // spaces, so a value cannot hold whitespace: its later part would be read as another
            // switch.
            foreach (var arg in _args.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = arg.IndexOf('=');
                // Only the name is lower-cased, so /Product=Foo matches /product and keeps Foo;
                // the split is at the first '=', so /affid=a=b gives a=b.
                var name = (separator < 0 ? arg : arg.Substring(0, separator)).ToLowerInvariant();
                // A switch without '=' gets a null value: /product alone sets ProductName to null,
                // while /product= sets it to an empty string.
                var value = separator < 0 ? null : arg.Substring(separator + 1);
                switch (name)
                {
                    // Mode switches overwrite each other, so /uninstall /repair gives Repair; any
                    // switch given twice keeps its last value.
                    case "/install":
                        result.InstallerMode = InstallerMode.Install;
                        break;
                    case "/uninstall":
                        result.InstallerMode = InstallerMode.Uninstall;
                        break;
                    case "/update":
                        result.InstallerMode = InstallerMode.Update;
                        break;
                    case "/hardremove":
                        result.InstallerMode = InstallerMode.HardRemove;
                        break;
                    case "/repair":
                        result.InstallerMode = InstallerMode.Repair;
                        break;
                    case "/silent":
                        result.IsSilent = true;
                        break;
                    case "/product":
                        result.ProductName = value;
                        break;
                    case "/version":
                        result.VersionToUpdate = value;
                        break;
                    case "/affid":
                        result.Affid = value;
                        break;
                    // An unknown name stops the whole parse, while a known switch with an unused
                    // value, such as /silent=no, still matches and sets IsSilent.
                    default:
                        throw new ArgumentException($"Unknown startup argument {arg} in {_args}.");
                }
            }
            return result;
        }

        /// <summary>
        /// Settable only inside the parser; callers get it through the read-only
        /// IInstallerStartupArgs.
        /// </summary>
        private class InstallerStartupArgs : IInstallerStartupArgs
        {
            private readonly string _text;

            public InstallerStartupArgs(string text)
            {
                _text = text;
            }

            public InstallerMode InstallerMode { get; set; }
            public bool IsSilent { get; set; }
            public string ProductName { get; set; }
            public string VersionToUpdate { get; set; }
            public string Affid { get; set; }

            /// <summary>
            /// Gives the text as it was passed in, or an empty string when it was null.
            /// </summary>
            public override string ToString()
            {
                return _text;
            }
        }
    }
}
