/*
 * Serializes objects to JSON text.
 */
using Exceptionless.Json;

namespace Installer.Core.Helpers
{
	public static class Json
	{
		public static string Serialize<T>(T value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}
