/*
 * Decides when to show the rate prompt, using counters and flags kept in GameData. Initialize
 * subscribes CheckShowRate to the CheckShowRate event and, when the stored day differs from
 * today's UTC day, clears the daily win count and the shown-today flag. CheckShowRate stops if the
 * player clicked rate, already saw the prompt today, or has an unlock level below 8; otherwise it
 * opens the view after a 1.5 second timer.
 */
using UnityEngine;
using System;

public class RateController : SingletonController<RateController>
{
    private const int SHOW_RATE_WIN_TIME_LEAST = 6;
    private const int SHOW_LEVEL_LEAST = 8;

    private GameData gd;

    public override void Initialize()
    {
        base.Initialize();

        globalDispatcher.addEventListener(EventName.CheckShowRate, CheckShowRate);

        gd = GameData.GetInstance();

        // 如果是第二天，之前的统计数据清零
        int today = TimeUtils.DateToInt(DateTime.UtcNow);
        int lastDay = gd.GetInt("last_rate_day", 0);
        if(today != lastDay)
        {
            gd.SetInt("today_win_time", 0);
            gd.SetBool("today_has_shown_rate", false);
            gd.SetInt("last_rate_day", today);
        }
    }

    private void CheckShowRate()
    {
        if (gd.GetBool("has_click_rate", false))
        {
            return;
        }

        if(gd.GetBool("today_has_shown_rate", false))
        {
            return;
        }

        if (gd.GetInt("unlock_level", 1) < SHOW_LEVEL_LEAST)
        {
            return;
        }

        // The first prompt ignores the win count; later prompts need at least 6 wins today.
        if (!gd.GetBool("first_show_rate", false) ||
            gd.GetInt("today_win_time", 0) >= SHOW_RATE_WIN_TIME_LEAST)
        {
            GlobalRunningData.clickNextLevel = false;

            Singleton<TimeManager>.Instance.AddOnceTimer(1.5f, false,
                (object[] x) =>
                {
                    // The flags below are not set here, so a later check can show the prompt
                    // again.
                    if(GlobalRunningData.inGuideMask)
                    {
                        return;
                    }

                    Singleton<UIManager>.Instance.ShowView<RateView>(View.RateView);

                    StaticsUploader.Upload103("tripeaks_rate_show");

                    gd.SetBool("first_show_rate", true);

                    gd.SetBool("today_has_shown_rate", true);

                    // Stamping today stops the next Initialize on the same UTC day from clearing
                    // the shown flag.
                    gd.SetInt("last_rate_day", TimeUtils.DateToInt(DateTime.UtcNow));
                });
        }
    }



}
