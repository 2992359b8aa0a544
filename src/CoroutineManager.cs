/// <summary>
/// 给非 MonoBehaviour 的代码借用 StartCoroutine / StopAllCoroutines
/// </summary>
public class CoroutineManager : SingletonManager<CoroutineManager>
{
}
