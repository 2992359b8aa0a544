/// <summary>
/// An empty singleton model with no fields or methods of its own.
/// </summary>
public class OverModel : Singleton<OverModel> {
}
