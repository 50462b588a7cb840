/*
 * Stand-in for the Exceptionless client configuration: the settings the installer writes and the
 * check that an API key is set before the client registers.
 */
using System;
using System.Collections.Generic;

namespace Exceptionless
{
    public class ExceptionlessConfiguration
    {
        public string ApiKey { get; set; }

        public IDictionary<string, object> DefaultData { get; } = new Dictionary<string, object>();

        public void SetVersion(Version version)
        {
            DefaultData["Version"] = version;
        }

        public void SetUserIdentity(string identity, string name)
        {
            DefaultData["UserIdentity"] = identity;
            DefaultData["UserName"] = name;
        }

        public ValidationResult Validate()
        {
            var messages = new List<string>();
            if (string.IsNullOrEmpty(ApiKey) || ApiKey.Length < 10)
                messages.Add("ApiKey is not set.");
            return new ValidationResult(messages);
        }
    }

    public class ValidationResult
    {
        public ValidationResult(ICollection<string> messages)
        {
            Messages = messages;
        }

        public ICollection<string> Messages { get; }

        public bool IsValid => Messages.Count == 0;
    }
}
