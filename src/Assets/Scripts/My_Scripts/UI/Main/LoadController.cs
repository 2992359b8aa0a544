/*
 * Startup loader: Awake initializes the SDK and statistics, and Start requests server time and
 * loads scene 1 asynchronously with activation held. The scene activates only once LOAD_TIME_LEAST
 * seconds have passed since the first frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadController : MonoBehaviour
{
    private AsyncOperation operation;
    private float curTime;

    /// <summary>
    /// Minimum number of seconds before the loaded scene may activate. If loading takes longer,
    /// activation happens as soon as the load completes.
    /// </summary>
    private float LOAD_TIME_LEAST = 5.2f;

    private void Awake()
    {
        SDKInit();
        StaticsUploader.Upload103("tripeaks_enters");   //进入游戏
        CompanySDKInterfaces.Statistics.Upload103Statistics(1889, "open_app", string.Empty, "449", string.Empty);
        Input.multiTouchEnabled = false;

        // Turns off the debug flag and all Unity logging from this point on.
        GlobalRunningData.isDebug = false;
        Debug.unityLogger.logEnabled = false;
    }

    private void SDKInit()
    {
        bool enableDebug = false;
        CompanySDKInterfaces.Statistics.Init();
        CompanySDKInterfaces.BuySDK.Init(0, "YOUR_GAME_ID", "YOUR_APP_KEY", "YOUR_APP_SECRET", enableDebug);
        CompanySDKInterfaces.Statistics.EnableLog(enableDebug);
        CompanySDK.Instance.Init(enableDebug);
    }

    // Start is called before the first frame update
    void Start()
    {
        TimeUtils.RequestServerTime();
        StartCoroutine(LoadScene(1));
    }

    // Update is called once per frame
    void Update()
    {
        curTime += Time.deltaTime;
        // From 5.2 s on, OnTimeOver runs on every frame.
        if (curTime >= LOAD_TIME_LEAST)
        {
            OnTimeOver();
        }
    }

    //加载场景
    IEnumerator LoadScene(int sceneIndex)
    {
        operation = SceneManager.LoadSceneAsync(sceneIndex);
        // While activation is held, Unity stops progress at 0.9 and the operation does not finish,
        // so the yield below waits until OnTimeOver allows activation.
        operation.allowSceneActivation = false;
        Debug.Log(">>>加载场景：" + operation.progress);
        yield return operation;
    }

    //加载场景计时，避免加载出现闪屏
    private void OnTimeOver()
    {
        operation.allowSceneActivation = true;
    }
}
