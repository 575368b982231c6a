/// <summary>
/// Ten page kinds plus None, which is zero and the default.
/// </summary>
public enum TDPageType {
	None,
	MainMenu,
	PartySelect,
	ResultPage,
	ShopPage,
	Game,
	EventLBPage,
	Options,
	Awards,
	ArenaPage,
	BetaPage
}
