/// <summary>
/// Adds nothing to Go_12_GameUI; the events the manager subscribes to come from it.
/// </summary>
public class Loop_Go_GameUI : Go_12_GameUI
{
    
}
