/// <summary>
/// Defines the visual styles available for toolbars.
/// </summary>
public enum ToolbarTheme
{
	/// <summary>
	/// Styles a toolbar can be drawn with.
	/// </summary>
	Toolbar, MediaToolbar, CommunicationsToolbar, BrowserTabBar, HelpBar
}
