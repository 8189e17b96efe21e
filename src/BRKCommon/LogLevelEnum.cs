namespace VelneTro.BRK.BRKCommon
{
	/// <summary>
	/// Log levels as byte constants, so they compare directly with the byte settings. A higher
	/// number means more detail.
	/// </summary>
	internal static class LogLevelEnum
	{
		public const byte FATAL = 1;
		public const byte ERROR = 2;
		public const byte WARN = 3;
		public const byte INFO = 4;
		public const byte DEBUG = 5;
		public const byte TRACE = 6;
	}
}
