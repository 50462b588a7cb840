/*
 * One Windows Installer progress record, such as "1: 0 2: 1200 3: 0 4: 0": field 1 is the message
 * type and field 2 its value. Fields that are missing or of an unknown type stay null.
 */
using System;
using System.Text.RegularExpressions;

namespace InstallManager.Msi
{
	public enum MsiProgressMessageType
	{
		OperationStart = 0,
		ProgressReport = 2
	}

	public class MsiProgressMessage
	{
		private static readonly Regex FieldPattern = new Regex(@"(\d+):\s*(-?\d+)");

		public MsiProgressMessage(string record)
		{
			foreach (Match field in FieldPattern.Matches(record ?? string.Empty))
			{
				var value = int.Parse(field.Groups[2].Value);
				if (field.Groups[1].Value == "1" && Enum.IsDefined(typeof(MsiProgressMessageType), value))
					ProgressMessageType = (MsiProgressMessageType)value;
				else if (field.Groups[1].Value == "2")
					Value = value;
			}
		}

		public int? Value { get; }

		public MsiProgressMessageType? ProgressMessageType { get; }
	}
}
