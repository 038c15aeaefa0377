/// <summary>
/// Score handler bound by the main and match interface modules; nothing asks it for anything.
/// </summary>
public class ScoreHandler
{
}
