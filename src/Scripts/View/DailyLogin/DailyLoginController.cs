/*
 * Decides when to show the daily reward dialog and records claims in GameData. Before the dialog
 * has ever been shown it appears at once, except in a first play session, which needs an unlocked
 * level of at least 7. After that it appears once per UTC day, starting from the stored day index.
 * GetReward passes that day's reward to the view, then advances the index modulo 7 and stores
 * today so the dialog stays away until the date changes.
 */
using System;

public class DailyLoginController : SingletonController<DailyLoginController>
{
    private DailyLoginView view;
    private GameData gd;

    private const int SHOW_DAILY_LEVEL_LEAST = 7;

    public int dayIndex; //领取第几天
    /// <summary>
    /// Set by CheckShowDailyLogin and saved by GetReward, so a claim must follow a check.
    /// </summary>
    private int today;

    public override void Initialize()
    {
        base.Initialize();

        globalDispatcher.addEventListener(EventName.CheckShowDailyLogin, CheckShowDailyLogin);

        gd = GameData.GetInstance();
        Singleton<DailyLoginModel>.Instance.Initialize();
    }

    private void CheckShowDailyLogin()
    {
        dayIndex = 0;

        // Taken from UTC, so the day changes at UTC midnight rather than local midnight.
        today = TimeUtils.DateToInt(DateTime.UtcNow);

        var hasShownDaily = gd.GetBool("first_show_daily", false);
        if (!hasShownDaily)
        {
            if (GlobalRunningData.isFirstPlayGame)
            {
                var maxLv = gd.GetInt("unlock_level", 1);
                if (maxLv >= SHOW_DAILY_LEVEL_LEAST)
                {
                    ShowDailyLogin();
                }
            }
            else
            {
                ShowDailyLogin();
            }
        }
        else
        {
            var lastDailyDay = gd.GetInt("last_daily_day", 0);

            if (lastDailyDay == today)
            {
                return;
            }

            dayIndex = gd.GetInt("cur_daily_index", 0);

            ShowDailyLogin();
        }
    }

    private void ShowDailyLogin()
    {
        GlobalRunningData.clickNextLevel = false;
        GlobalRunningData.inDailyDialog = true;

        StaticsUploader.Upload103("tripeaks_dailyreward_show", string.Empty, string.Empty, (dayIndex + 1).ToString());

        view = Singleton<UIManager>.Instance.ShowView<DailyLoginView>(View.DailyLoginView);

        // Set as soon as the dialog shows, so later checks take the per-day branch; until a claim
        // stores last_daily_day, that branch shows the dialog again.
        gd.SetBool("first_show_daily", true);
    }

    public void OnWatchVideo(CallBack callBack)
    {
        SingletonManager<MyAdManager>.Instance.ShowRewardVideo(() =>
        {
            callBack();
        });
    }

    public void GetReward(bool needDouble)
    {
        // Multiplier sent only to the statistic; the view receives needDouble itself.
        var tmpDouble = needDouble ? 2 : 1;

        StaticsUploader.Upload103("tripeaks_dailyreward_collect", tmpDouble.ToString(), string.Empty, (dayIndex + 1).ToString());

        var reward = Singleton<DailyLoginModel>.Instance.GetDailyReward(dayIndex);

        view.GetRewardDetail(reward, needDouble);

        dayIndex++;

        // The stored index wraps, so after index 6 (day 7) the next check starts at 0 again, while
        // the in-memory dayIndex reaches 7.
        gd.SetInt("cur_daily_index", dayIndex % 7);
        gd.SetInt("last_daily_day", today);
    }
}
