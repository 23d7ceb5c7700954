/*
 * Chooses the small or large texture variant requested from IMinimapDataSource.
 */
namespace App.Presentation.Minimap
{
	public enum MinimapImageType
	{
		Small,
		Large
	}
}
