// The game's own UIExtensions namespace (missing from the sources): MainMenuPanel imports it but uses nothing from it.
namespace UIExtensions
{
	internal static class Placeholder
	{
	}
}
