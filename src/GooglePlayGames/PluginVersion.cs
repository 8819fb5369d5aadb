/*
 * Holds version values as compile-time constants, which are copied into the code that uses them.
 */
namespace GooglePlayGames
{
	public class PluginVersion
	{
		public const int VersionInt = 2306;
		
		public const string VersionString = "0.9.02";
		
		public const long MinGmsCoreVersionCode = 4452000L;
	}
}
