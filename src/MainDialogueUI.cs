/// <summary>
/// The main dialogue panel; it types lines and holds option buttons exactly as a bubble does.
/// </summary>
public class MainDialogueUI : CharDialogueUI
{
}
